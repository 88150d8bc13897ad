/*
 * Scores assets for a risk analysis. RunLOFCOFAsync scores one LOF or COF item for each asset in
 * scope. Before walking the active asset layer it builds default classes through
 * CreateClassification if the item has none, then gathers the item's source data: spatial
 * features, model values, external fields, inspections, saved selections or queries.
 * CalculateTotalLOFCOFAsync merges the per-asset scores each item already holds into one
 * RiskResult per asset. RunRisk passes the LOF and COF totals to AssetModule.CalculateRisk,
 * attaches summaries and saves. Loaders read item and risk JSON, and a one-time upgrade moves
 * items embedded in older risks into files of their own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Editing;
using Newtonsoft.Json;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Property;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Application;
using CyneTra.AssetModule.Utl;
using CyneTra.EngineModule.Refinery;
using CyneTra.Calculator;

namespace CyneTra.AssetModule.Risk
{
    /// <summary>
    /// Holds only static methods and no fields. All state lives on the RiskInfo and COFItemInfo
    /// objects passed in. Several methods change those objects in place, setting Classes, Enable,
    /// ExternalData, SpatialFeatures, FieldIndex and RiskSummaries, so an item that is scored twice
    /// carries the first run's changes into the second.
    /// </summary>
    public class RiskUtl
    {
        /// <summary>
        /// Opens the sensitivity editor for one named risk. The checks run in this order: license,
        /// global sensibility info, the risk, its results, and then its LOF and COF name lists.
        /// Each failed check shows an information message and returns. A failure here writes no log
        /// entry and opens no dialog.
        /// </summary>
        public static void EditRiskSensitivity(string sName)
        { 
            // The license is checked before any service data is read, so an unlicensed user never
            // loads risk data through this path.
            if (!AssetModule.IsAssetLicenseEligible())
            {
                CyneTra.Application.ServiceModule.ShowMsg("It requires an AquaTwin Asset license to launch Risk Sensibility.", MessageCategory.Information, null);
                return;
            }
                
            // The sensibility settings come from the AssetService singleton and not from the risk,
            // so the editor gets the same settings object whichever risk is edited.
            RiskSensibilityInfo pSensibilityInfo = CyneTra.Application.AssetService.GetInstance().GetRiskSensibilityInfo();
            if (pSensibilityInfo == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Risk sensibility information is empty.", MessageCategory.Information, null);
                return;
            }
            // The risk is looked up by its name. A name with no stored risk gives null, and that
            // produces the "is empty" message below.
            RiskInfo pRiskInfo = CyneTra.Application.AssetService.GetInstance().GetRiskInfo(sName);
            if(pRiskInfo == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Risk " + sName + " is empty.", MessageCategory.Information, null);
                return;
            }
            // A null RiskResults list and an empty one are treated the same way. Both stop the
            // editor before the LOF and COF lists are checked.
            if (pRiskInfo.RiskResults == null || pRiskInfo.RiskResults.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Risk " + sName + "'s results are empty.", MessageCategory.Information, null);
                return;
            }
            // The editor opens if at least one of LOF or COF is present.
            if ((pRiskInfo.LOFList == null || pRiskInfo.LOFList.Count < 1) &&
                (pRiskInfo.COFList == null || pRiskInfo.COFList.Count < 1))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Risk " + sName + "'s LOF and COF information is empty.", MessageCategory.Information, null);
                return;
            }

            // A fresh dialog is created on every call, so no editor state is kept between calls.
            frmEditRiskSensitivity dlg = new frmEditRiskSensitivity();
            // When Init returns false, no dialog is shown and nothing is logged. This method adds
            // no message of its own in that case.
            if (dlg.Init(pSensibilityInfo, pRiskInfo))
            {
                // ShowDialog is modal, so the log line below runs only after the form closes. Its
                // DialogResult is ignored.
                dlg.ShowDialog();
                // The edit is logged whenever the dialog was shown, whether or not anything
                // changed.
                CyneTra.Application.Logger.AddLog(LogArea.AssetRisk, LogAction.UPDATE, "Risk", sName, "Edit risk sensitivity data.");

            }
                        
        }
        /// <summary>
        /// Opens the grouping editor for one named risk. It checks less than EditRiskSensitivity
        /// does: only the license, that the risk exists, and that it has results. The LOF and COF
        /// lists are not checked here.
        /// </summary>
        public static void EditRiskGrouping(string sName)
        {
            if (!AssetModule.IsAssetLicenseEligible())
            {
                CyneTra.Application.ServiceModule.ShowMsg("It requires an AquaTwin Asset license to launch Risk Grouping.", MessageCategory.Information, null);
                return;
            }
            // The risk is read by name from the AssetService singleton, as in the sensitivity
            // editor.
            RiskInfo pRiskInfo = CyneTra.Application.AssetService.GetInstance().GetRiskInfo(sName);
            if (pRiskInfo == null)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Risk " + sName + " is empty.", MessageCategory.Information, null);
                return;
            }
            // Grouping works on the stored results, so a risk without results is refused with a
            // message.
            if (pRiskInfo.RiskResults == null || pRiskInfo.RiskResults.Count < 1)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Risk " + sName + "'s results are empty.", MessageCategory.Information, null);
                return;
            }

            frmEditRiskGrouping dlg = new frmEditRiskGrouping();
            // Init receives only the risk. A false result skips the dialog and the log entry
            // without any message.
            if (dlg.Init(pRiskInfo))
            {
                dlg.ShowDialog();
                // The edit is logged whenever the dialog was shown, whether or not anything
                // changed.
                CyneTra.Application.Logger.AddLog(LogArea.AssetRisk, LogAction.UPDATE, "Risk", sName, "Edit risk grouping data.");

            }

        }
        /// <summary>
        /// Runs one stored risk from start to finish on the calling thread. It loads the risk,
        /// loads its named LOF and COF items, totals each side, combines the two sides through
        /// AssetModule.CalculateRisk, attaches summaries and saves. No BackgroundWorker is passed,
        /// so the stages below neither report progress nor check for cancellation.
        /// </summary>
        public static void RunRisk(string sName)
        {
            // Unlike the two editors, this method makes no license check, and it returns without a
            // message when the service is missing.
            AssetService pAssetService = AssetService.GetInstance();
            if (pAssetService == null) return;

            // The start message is shown before any data is read, so it appears even when the run
            // then fails at a later check.
            ServiceModule.ShowMsg("Running Risk " + sName + "...", MessageCategory.Information, null);

            // A risk that cannot be read stops the run here, before any item files are loaded.
            RiskInfo pRiskInfo = pAssetService.GetRiskInfo(sName);
            if (pRiskInfo == null)
            {
                ServiceModule.ShowMsg("Could not read data of Risk " + sName, MessageCategory.Information, null);
                return;
            }

            // Keeps only the LOF and COF items named in the risk. The rest are loaded disabled
            // and left out.
            List<COFItemInfo> pLOFItems = GetLOFCOFInfoList(true, pRiskInfo.LOFList)?.Where(p => p.Enable).ToList();
            // The ?. operator passes a null item list through as null, and the check below treats
            // that the same way as an empty filtered list.
            List<COFItemInfo> pCOFItems = GetLOFCOFInfoList(false, pRiskInfo.COFList)?.Where(p => p.Enable).ToList();

            // The run goes on when only one side has enabled items. The empty side's total then
            // comes back null, because CalculateTotalLOFCOFAsync returns null for a null or empty
            // item list.
            if ((pLOFItems == null || pLOFItems.Count < 1) &&
                (pCOFItems == null || pCOFItems.Count < 1)){
                ServiceModule.ShowMsg(sName + ": could not retrieve LOF/COF information.", MessageCategory.Information, null);
                return;
            }

            
            // worker and e are null, so the cancellation and progress branches inside the total
            // calculation are skipped. Each side uses its own peak-or-sum flag stored on the risk.
            List<RiskResult> pLOFList = CalculateTotalLOFCOF(null, null, pLOFItems, pRiskInfo, true, pRiskInfo.LOFUsePeakValue);
            List<RiskResult> pCOFList = CalculateTotalLOFCOF(null, null, pCOFItems, pRiskInfo, false, pRiskInfo.COFUsePeakValue);

            // The run stops only when both totals are missing. A single empty side is passed on to
            // CalculateRisk as it is.
            if ((pLOFList == null || pLOFList.Count < 1) &&
                (pCOFList == null || pCOFList.Count < 1))
            {
                ServiceModule.ShowMsg(sName + ": could not calculate LOF/COF results.", MessageCategory.Information, null);
                return;
            }
            // Without risk weighting both totals are weighted 1, which leaves them unchanged.
            float rLOFTotalWeighting = 1;
            float rCOFTotalWeighting = 1;
            // With weighting on, each side's stored total weighting is cast to float and passed to
            // CalculateRisk. For example, LOFTotalWeighting 0.6 and COFTotalWeighting 0.4 are
            // passed as 0.6f and 0.4f.
            if (pRiskInfo.ApplyRiskWeighting){
                rLOFTotalWeighting = (float)pRiskInfo.LOFTotalWeighting;
                rCOFTotalWeighting = (float)pRiskInfo.COFTotalWeighting;
            }
            // The first argument is true only when LOFDataSource is 1.
            List<RiskResult> pRiskList = AssetModule.CalculateRisk(pRiskInfo.LOFDataSource == 1 , pLOFList, pCOFList, pRiskInfo, rLOFTotalWeighting, rCOFTotalWeighting, false);
            // A null list from CalculateRisk counts as a failure, and an empty list counts as a
            // run that scored nothing. Each gets its own message.
            if (pRiskList == null)
            {
                ServiceModule.ShowMsg(sName + ": failed to run risk analysis.", MessageCategory.Information, null);
                return;    
            }
            if (pRiskList.Count < 1)
            {
                ServiceModule.ShowMsg(sName + ": risk results are empty.", MessageCategory.Information, null);
                return;
            }
                

            // The summaries are stored on the risk before saving, so the save writes them with the
            // risk.
            List<RiskSummary> pRiskSummaryList = AssetModule.GetRiskSummaryArray(pRiskList);
            pRiskInfo.RiskSummaries = pRiskSummaryList;

            // pInfo is the same object as pRiskInfo, so the save below includes the summaries set
            // above.
            RiskInfo pInfo = pRiskInfo;
            // A failed save ends the run without a message here, and the run is not logged.
            if (!pAssetService.SaveRiskInfoToDB(pInfo, true))
                return;

            // The log entry is written only after a successful save.
            CyneTra.Application.Logger.AddLog(LogArea.AssetRisk, LogAction.COMPUTE, "Risk", sName, "Run risk simulation.");

            ServiceModule.ShowMsg("Run was successful.", MessageCategory.Information, null);

        }

        /// <summary>
        /// It only fills items that have no classes yet.
        /// </summary>
        private static async Task EnforceClassificationAsync(bool bIsWater, List<COFItemInfo> pLOFCOFItems)
        {
            // Items are classified one at a time in list order, and each call is awaited before
            // the next one starts. The caller has already returned early for a null list.
            foreach (COFItemInfo pItem in pLOFCOFItems)
            {
                if (pItem.Classes == null || pItem.Classes.Count == 0)
                {
                    // The bool result is not checked. An item whose classification returns false
                    // goes on to scoring with whatever Classes it still holds.
                    await CreateClassification(bIsWater, pItem);
                }
            }
        }

        /// <summary>
        /// Builds nClass+1 equal-width break classes from 0 up, with scores from 0 to 10. For rMin
        /// 0, rMax 50 and nClass 5, the breakers are 0, 10, 20, 30, 40, then 50 + 50*0.2 = 60, with
        /// scores 0, 2, 4, 6, 8, 10.
        /// </summary>
        public static bool CreateClassification(COFItemInfo pClassifyInfo, double rMin, double rMax, int nClass = 5)
        {
            // Breakers are built from rMaxValue, but the overshoot of the last breaker is taken
            // from the original rMax - rMin. For equal values that overshoot is 0.
            double rMinValue = rMin;
            double rMaxValue = rMax;
            // When all values are equal the range is widened by 10 so the width is not zero. For
            // rMin = rMax = 7, the breakers are 0, 3.4, 6.8, 10.2, 13.6, 17.
            if(rMin == rMax)
                rMaxValue = rMax + 10;

            // UniqueValue false sends scoring through GetClassBreakCOF, which matches numeric
            // values against Breaker rather than text against Class.
            pClassifyInfo.UniqueValue = false;
            // Any existing classes are discarded and replaced by the new list.
            pClassifyInfo.Classes = new List<ClassInfo>();
            // nScore divides integers by nClass, so nClass must be above 0. The loop adds nClass+1
            // classes, the first at breaker 0.
            for (int i = 0; i <= nClass; i++)
            {
                // Breakers start from 0, not rMin, so a negative rMin lands entirely in the first
                // class.
                double rBreaker = i * rMaxValue / nClass;
                // Integer division rounds the score down. For nClass 3 the scores are 0, 3, 6 and
                // 10.
                int nScore = i * 10 / nClass;
                if(nScore > 10)
                    nScore = 10;
                // The last breaker extends 20% of the range past the maximum so the top value
                // still falls inside a class.
                if(i == nClass )
                    rBreaker = rMaxValue + (rMax-rMin)* 0.2;
                // Each class carries the item's ID as text. The "<=" label matches the <= test
                // that GetClassBreakCOF applies.
                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
            }
            // The method reaches this return whenever it finishes without an exception. It does no
            // check on its inputs.
            return true;
        }

        /// <summary>
        /// Fills default classes for an item according to its type, replacing any existing classes.
        /// It returns false when the item is null, its type is not handled, or the data it needs is
        /// missing.
        /// </summary>
        public static async Task<bool> CreateClassification(bool bIsWater, COFItemInfo pClassifyInfo, int nClass = 5)
        {
            // A null item gives false before the asset type is read.
            if (pClassifyInfo == null)
                return false;
            // The active asset type decides which queries are listed and which inspection data is
            // read in the cases below.
            int nAssetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
            // Each case does one of three things. It builds classes in place and returns true,
            // returns the result of a data-driven builder, or breaks out to the final false.
            switch (pClassifyInfo.COFType)
            {
                case COFType.COF_ATTRIBUTE:
                // Age gets fixed breakers 20, 40, 60, 80 and then 200 as a catch-all, with scores
                // 2, 4, 6, 8, 10 for nClass 5.
                if (pClassifyInfo.FieldName == "Age")
                    {
                        pClassifyInfo.UniqueValue = false;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        // The loop starts at 1, so there is no 0 breaker. Ages up to 20 land in
                        // the first class, and ages above 200 get DefaultScore.
                        for (int i = 1; i <= nClass; i++)
                        {
                            double rBreaker = i * 20;
                            if (i == nClass)
                                rBreaker = 200;
                            int nScore = i * 10 / nClass;
                            if (nScore > 10)
                                nScore = 10;                            
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                        }
                        return true;                    
                    }
                    else
                        return await CreateActiveAssetLayerClassification(pClassifyInfo, nClass, pClassifyInfo.FieldName);
                case COFType.COF_PROXIMITY:
                    // With no field name, the item scores the distance to the nearest feature, so
                    // classes are spread evenly over MaxDistance.
                    if (string.IsNullOrEmpty(pClassifyInfo.FieldName))
                    {
                        pClassifyInfo.UniqueValue = false;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        for (int i = 1; i <= nClass; i++)
                        {
                            // Distance classes score in reverse so nearer assets score higher. For
                            // MaxDistance 100 and nClass 5, the breakers are 20, 40, 60, 80, 100
                            // and the scores 10, 8, 6, 4, 2.
                            double rBreaker = i * pClassifyInfo.MaxDistance / nClass;
                            int nScore = (nClass-i+1) * 10 /nClass;
                            if(nScore > 10)
                                nScore = 10;                            
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                        }
                    }
                    else
                    {
                        // With a field name, the classes come from that field's values in the
                        // named external layer, not from distance.
                        return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    return true;
                case COFType.COF_INTERSECTION:
                    // With no field name, an intersection item only records whether the asset
                    // crosses, so two fixed unique classes are enough.
                    if (string.IsNullOrEmpty(pClassifyInfo.FieldName))
                    {
                        // The "0" and "1" classes match the Value 1 given to crossing assets in
                        // RunLOFCOFAsync.
                        pClassifyInfo.UniqueValue = true;
                        pClassifyInfo.Classes = new List<ClassInfo>();
                        pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "0", Label = "Not Crossing", Score = 0 });
                        pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "1", Label = "Crossing", Score = 10 });
                    }
                    else
                    {
                        // With a field name, the classes come from the crossing layer's field, in
                        // the same way as for proximity.
                        return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    return true;
                case COFType.COF_MODEL:
                    // Default classes depend on the model result field. A field that matches no
                    // case leaves Classes as it was.
                    switch (pClassifyInfo.FieldName)
                    {
                        case "Flow":
                        case "MaxFlow":
                        case "MinFlow":
                        case "MaxFlooding":
                            // For water models the breakers run from 0 to 1000 with a 5000
                            // catch-all. For other models the range is 0 to 10, with DefaultScore
                            // for values above it.
                            if (bIsWater)
                            {
                                pClassifyInfo.UniqueValue = false;
                                pClassifyInfo.Classes = new List<ClassInfo>();
                                // For nClass 5 the breakers are 0, 200, 400, 600, 800 and then
                                // 5000 as a catch-all, with scores 0 to 10 in steps of 2.
                                for (int i = 0; i <= nClass; i++)
                                {
                                    // i * 1000 / nClass is evaluated as an integer before it
                                    // becomes a double. For nClass 3 the breakers are 0, 333, 666,
                                    // and then the 5000 catch-all.
                                    double rBreaker = i * 1000 / nClass;
                                    int nScore = i * 10 / nClass;
                                    if (nScore > 10)
                                        nScore = 10;
                                    if (i == nClass)
                                        rBreaker = 5000;
                                    pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                                }
                            }
                            else
                            {
                                pClassifyInfo.UniqueValue = false;
                                pClassifyInfo.Classes = new List<ClassInfo>();
                                // This loop stops at nClass-1, so it gives nClass classes. For
                                // nClass 5 the breakers are 0, 2, 4, 6, 8 with scores 0, 2, 4, 6,
                                // 8, and values above 8 take DefaultScore.
                                for (int i = 0; i <= nClass-1; i++)
                                {
                                    // This is integer division again. For nClass 3 the breakers
                                    // are 0, 3 and 6, with scores 0, 3 and 6.
                                    double rBreaker = i * 10 / nClass;
                                    int nScore = i * 10 / nClass;
                                    if (nScore > 10)
                                        nScore = 10;
                                    if (i == nClass)
                                        rBreaker = 500;
                                    pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                                }
                            }
                            break;
                            // Capacity totals use the same 0-to-1000 breakers and the same 5000
                            // catch-all for water and sewer models alike.
                            case "MaxCapacity":
                            case "RemainCapacity":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass; i++)
                            {
                                double rBreaker = i * 1000 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;
                                if (i == nClass)
                                    rBreaker = 5000;                                
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }                            
                            break;
                        // For nClass 5 the velocity breakers are 0, 2, 4, 6 and 8. A velocity
                        // above 8 matches no class and takes DefaultScore.
                        case "Velocity":
                        case "MaxVelocity":
                        case "MinVelocity":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass-1; i++)
                            {
                                double rBreaker = i * 10 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;                                
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }                            
                            break;
                        // For nClass 5 the headloss breakers are 0, 4, 8, 12 and 16, with scores 0
                        // to 8 in steps of 2.
                        case "Headloss":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass-1; i++)
                            {
                                double rBreaker = i * 20 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // For nClass 5 the pressure breakers are 0, 40, 80, 120 and 160. Pressures
                        // above 160 take DefaultScore.
                        case "Pressure":
                        case "MaxPressure":
                        case "MinPressure":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass-1; i++)
                            {
                                double rBreaker = i * 200 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;                                
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }                            
                            break;
                        // For nClass 5 the unit headloss breakers are 0, 1, 2, 3 and 4, with
                        // scores 0, 2, 4, 6 and 8.
                        case "UnitHeadloss":
                        case "MaxUnitHeadloss":
                        case "MinUnitHeadloss":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass-1; i++)
                            {
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;                                
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }                            
                            break;
                        // Quality uses the same 0, 1, 2, 3, 4 breakers as unit headloss for nClass
                        // 5.
                        case "Quality":
                        case "MaxQuality":
                        case "MinQuality":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass-1; i++)
                            {
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;                                
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }                            
                            break;
                        // Depth uses the same breakers for nClass 5, so a depth of 2.5 falls in
                        // the class with breaker 3 and scores 6.
                        case "Depth":
                        case "MaxDepth":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass-1; i++)
                            {
                                double rBreaker = i * 5 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;                                
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }                            
                            break;
                        case "Capacity":
                        case "MaxDD":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass - 1; i++)
                            {
                                // Fractional breakers. For nClass 5 they are 0, 0.2, 0.4, 0.6,
                                // 0.8.
                                double rBreaker = (double)i / (double)nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // For nClass 5 the volume breakers are 0, 100, 200, 300 and 400. Volumes
                        // above 400 take DefaultScore.
                        case "Volume":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass-1; i++)
                            {
                                double rBreaker = i * 500 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;
                                if(i == nClass)
                                    rBreaker = 5000;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // These counts share the breakers 0, 4, 8, 12 and 16 for nClass 5, so 10
                        // affected elements fall in the 12 class and score 6.
                        case "LowPressureNode":
                        case "HighVelocityPipe":
                        case "HighHeadlossPipe":
                        case "ImpactedJunctions":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass-1; i++)
                            {
                                double rBreaker = i * 20 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // For nClass 5 the breakers are 0, 100, 200, 300 and 400, so a demand or
                        // population of 150 scores 4.
                        case "ImpactedDmd":
                        case "ImpactedPopulation":
                            pClassifyInfo.UniqueValue = false;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            for (int i = 0; i <= nClass-1; i++)
                            {
                                double rBreaker = i * 500 / nClass;
                                int nScore = i * 10 / nClass;
                                if (nScore > 10)
                                    nScore = 10;
                                if(i == nClass)
                                    rBreaker = 5000;
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Breaker = rBreaker, Label = "<=" + rBreaker.ToString(), Score = nScore });
                            }
                            break;
                        // Matches the field name "Staus" exactly as written. A field named
                        // otherwise falls to no case and keeps its old classes.
                        case "Staus":
                            // Status values are matched as exact text, so only "Open" and "Closed"
                            // score from these classes and any other text takes DefaultScore.
                            pClassifyInfo.UniqueValue = true;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "Open", Label = "Open", Score = 0 });
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "Closed", Label = "Closed", Score = 10 });
                            break;
                        // GetCOFValue turns a bool into text with Convert.ToString, which gives
                        // "True" or "False", so these two classes match boolean model values.
                        case "ServiceDisrupted":
                            pClassifyInfo.UniqueValue = true;
                            pClassifyInfo.Classes = new List<ClassInfo>();
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "False", Label = "Service Not Disrupted", Score = 0 });
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = "True", Label = "Service Disrupted", Score = 10 });
                            break;
                    }
                    // This return is reached for every model field name, matched or not, so a
                    // COF_MODEL item always reports success here.
                    return true;
                case COFType.COF_SELECTION:
                    // Classes are cleared before the file list is read. With no saved selections
                    // the item ends with an empty class list and still returns true.
                    pClassifyInfo.UniqueValue = true;
                    pClassifyInfo.Classes = new List<ClassInfo>();                    
                    string[] filePaths = AssetService.GetInstance().GetSelectionFiles();
                    if (filePaths != null)
                    {
                        foreach (string filePath in filePaths)
                        {
                            // Class names are file names without their extension, the same key
                            // that RunLOFCOFAsync uses to load each SelectionInfo and to match it
                            // to a class.
                            string sName = Path.GetFileNameWithoutExtension(filePath);
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            // Each saved selection becomes a class, scored 1, 2, 3 and so on in
                            // file order. Every one after the tenth scores 10.
                            if (pClassifyInfo.Classes.Count >= 10)
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = 10 });
                            else
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = pClassifyInfo.Classes.Count + 1 });
                        }
                    }
                    return true;
                case COFType.COF_QUERY:
                    pClassifyInfo.UniqueValue = true;
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    // Only queries for the active asset type are listed, so switching the asset
                    // type changes which classes are built.
                    List<QueryInfo> pQueryInfos = AssetService.GetInstance().GetQueryInfos(nAssetType);
                    if (pQueryInfos != null)
                    {
                        foreach (QueryInfo p in pQueryInfos)
                        {
                            // Queries with an empty name are skipped and take no score number, so
                            // the numbering stays without gaps.
                            string sName = p.Name;
                            if (string.IsNullOrEmpty(sName))
                            {
                                continue;
                            }
                            // Query classes follow the same 1-to-10 scoring, in the order
                            // GetQueryInfos returns them.
                            if (pClassifyInfo.Classes.Count >= 10)
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = 10 });
                            else
                                pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Class = sName, Label = sName, Score = pClassifyInfo.Classes.Count + 1 });
                        }
                    }
                    return true;
                case COFType.COF_EXTERNAL_LAYER:
                    // External layer items always classify a field of the named layer. An empty
                    // layer or field name returns false.
                    return await CreateExternalLayerClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                case COFType.COF_EXTERNAL_TABLE:
                    // External table items classify a field of the named standalone table through
                    // the table counterpart of the layer builder.
                    return await CreateExternalTableClassification(pClassifyInfo.LayerName, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                case COFType.COF_INSPECTION:
                    // Inspection classes exist only for asset types 8 and 0. Other types fall to
                    // the final return false.
                    if (nAssetType == 8)
                    {
                        List<Inspection> pIspList = AssetService.GetInstance().GetPipeInspectionData(true);
                        if (pIspList == null || pIspList.Count < 1)
                            return false;
                        // The classes are built from the named field across the pipe inspection
                        // list. An empty or missing list returns false before that.
                        return ExtensionMethod.CreateListClassification<Inspection>(pIspList, pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    else if (nAssetType == 0)
                    {
                        List<ManholeInspection> pIspList = AssetService.GetInstance().GetManholeInspectionData(true);
                        if (pIspList == null || pIspList.Count < 1)
                            return false;
                        // Manhole inspections are classified the same way from their own list
                        // type.
                        return ExtensionMethod.CreateListClassification<ManholeInspection>(pIspList,  pClassifyInfo, nClass, pClassifyInfo.FieldName);
                    }
                    break;
                case COFType.COF_FAULTVIEW:
                    // Fault view items classify the named field across the fault view pipe list. A
                    // missing or empty list returns false.
                    List<FaultViewPipe> pFVPipeList = AssetService.GetInstance().GetFaultViewPipes();
                    if (pFVPipeList == null || pFVPipeList.Count < 1)
                        return false;
                    return ExtensionMethod.CreateListClassification<FaultViewPipe>(pFVPipeList, pClassifyInfo, nClass, pClassifyInfo.FieldName);
            }
            // This is reached by inspection items for asset types other than 8 and 0, and by any
            // COFType that has no case above.
            return false;
        }

        /// <summary>
        /// Classifies a field of the active asset layer, and returns false when the field name is
        /// empty or no asset layer is open.
        /// </summary>
        private static async Task<bool> CreateActiveAssetLayerClassification(COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sField))
                return false;
            FeatureLayer pAssetLayer = AssetModule.GetActiveAssetLayer();
            if (pAssetLayer == null)
                return false;

            // The active asset layer goes through the same schema-and-sort builder as an external
            // layer.
            return await CreateLayerClassification(pAssetLayer, pClassifyInfo, nClass, sField);
        }

        /// <summary>
        /// Looks up an external feature layer by name and classifies one of its fields. An empty
        /// layer name, an empty field name or no matching layer gives false.
        /// </summary>
        private static async Task<bool> CreateExternalLayerClassification(string sLayer, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sLayer))
                return false;
            if (string.IsNullOrEmpty(sField))
                return false;
            
            // LayerWrapper resolves the name to a feature layer. A null result means no layer of
            // that name was found.
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pLayer == null)
                return false;
            return await CreateLayerClassification(pLayer, pClassifyInfo, nClass, sField);
        }

        /// <summary>
        /// Works out whether the field is numeric, date or text from the layer schema, and hands a
        /// cursor sorted on that field to CreateDataClassification. It returns false if the feature
        /// class, field or any row is missing.
        /// </summary>
        private static async Task<bool> CreateLayerClassification(FeatureLayer pLayer, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sField))
                return false;
            // Schema reads and cursor work run inside QueuedTask.Run, the ArcGIS Pro worker thread
            // that geodatabase calls need.
            return await QueuedTask.Run(async () =>
            {
                FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                if (pFeatureClass == null)
                    return false;
                // The definition supplies the field list, so the field type can be read before any
                // row is.
                FeatureClassDefinition pFeatureClassDefinition = await LayerWrapper.GetFeatureClassDefinition(pFeatureClass);
                if (pFeatureClassDefinition == null)
                    return false;
                int nFldIndex = pFeatureClassDefinition.FindField(sField);
                if (nFldIndex == -1)
                    return false;
                // The field is taken from the schema by index, so its declared type decides how
                // the data is classified, not the values it holds.
                Field pField = pFeatureClassDefinition.GetFields()[nFldIndex];

                bool isNumarical = false;
                if (pField.FieldType == ArcGIS.Core.Data.FieldType.Double || pField.FieldType == ArcGIS.Core.Data.FieldType.Integer ||
                    pField.FieldType == ArcGIS.Core.Data.FieldType.Single)
                    isNumarical = true;

                // LayerWrapper.Sort returns rows ordered by sField. A null cursor, or a layer with
                // no rows, ends with false and leaves the classes unchanged.
                RowCursor pCursor = await LayerWrapper.Sort(pFeatureClass, sField);
                // This MoveNext positions the cursor on the first row. CreateDataClassification
                // reads Current before advancing, so the first row is not skipped.
                if (pCursor == null || !pCursor.MoveNext())
                    return false;
                // The raw FieldType is passed on, and CreateDataClassification decides for itself
                // between numeric and distinct-value handling.
                return await CreateDataClassification( pCursor, pClassifyInfo, nClass, sField, pField.FieldType);
            });
        }

        /// <summary>
        /// Table counterpart of CreateExternalLayerClassification. It finds the standalone table by
        /// name and classifies one field, and gives false for an empty name or a missing table.
        /// </summary>
        private static async Task<bool> CreateExternalTableClassification(string sTable, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sTable))
                return false;
            if (string.IsNullOrEmpty(sField))
                return false;

            // A null table means that no standalone table of that name was found.
            StandaloneTable pTable = LayerWrapper.GetTable(sTable);
            if (pTable == null)
                return false;
            return await CreateTableClassification(pTable, pClassifyInfo, nClass, sField);
        }

        /// <summary>
        /// Expects the cursor to be on its first row already. Numeric and date fields get nClass
        /// equal-width classes between the observed min and max. Other fields get one class per
        /// distinct value.
        /// </summary>
        private static async Task<bool> CreateDataClassification(RowCursor pCursor, COFItemInfo pClassifyInfo, int nClass, string sField, ArcGIS.Core.Data.FieldType nFieldType)
        {
            if (string.IsNullOrEmpty(sField))
                return false;
            // Both callers invoke this from inside their own QueuedTask, and the rows are read on
            // the task that runs this lambda.
            return await QueuedTask.Run(async () =>
            {
                if (pCursor == null)
                    return false;
                Row pRow = pCursor.Current;
                if (pRow == null)
                    return false;
                bool isNumarical = false;
                // Double, Integer, Single and Date count as numeric. Every other type, such as
                // String, is classified by distinct value.
                if (nFieldType == ArcGIS.Core.Data.FieldType.Double || nFieldType == ArcGIS.Core.Data.FieldType.Integer ||
                    nFieldType == ArcGIS.Core.Data.FieldType.Single || nFieldType == ArcGIS.Core.Data.FieldType.Date)
                    isNumarical = true;

                // The field is found again on the row, and -1 gives false before any classes are
                // changed.
                int nFldIndex = pRow.FindField(sField);
                if (nFldIndex == -1)
                    return false;

                List<string> pClassNames = new List<string>();
                double rMin = 0;
                double rMax = 0;
                string sValue = "";
                double rValue = 0;
                // nScore serves twice: first as the running score of each text class, and later as
                // the score of each numeric class.
                int nScore = 0;
                double rBreak = 0;
                // bInteger decides whether breaks are rounded to whole numbers. It is set for
                // Integer fields and for dates.
                bool bInteger = false;
                // bFirstRecord stays true until a non-null year is seen, so nulls that come first
                // do not fix the date range.
                bool bFirstRecord = true;
                if (isNumarical)
                {
                    pClassifyInfo.UniqueValue = false;
                    // Dates are classified by year only.
                    if (nFieldType == ArcGIS.Core.Data.FieldType.Date)
                    {
                        if(pRow[nFldIndex] != null)
                        {
                            DateTime dtValue = Convert.ToDateTime(pRow[nFldIndex]);
                            rMin = dtValue.Year;
                            rMax = dtValue.Year;
                            bFirstRecord = false;
                        }
                        else
                        {
                            // If the first date is null, the range starts at 1900 to 2000 and
                            // bFirstRecord stays true, so the first non-null year replaces both
                            // limits.
                            rMin = 1900;
                            rMax = 2000;
                        }
                        // Years are whole numbers, so date breaks are rounded to 0 decimals, as
                        // integer breaks are.
                        bInteger = true;
                    }
                    else
                    {
                        rMin = Convert.ToDouble(pRow[nFldIndex]);
                        rMax = Convert.ToDouble(pRow[nFldIndex]);
                        // Only the Integer type rounds breaks to whole numbers. Double and Single
                        // breaks keep 4 decimals.
                        bInteger = (nFieldType == ArcGIS.Core.Data.FieldType.Integer);
                    }
                }
                else
                {
                    pClassifyInfo.UniqueValue = true;
                    // Text classes depend on rows sorted by this field. A class is added only when
                    // a value differs from the previous row, so equal values must be adjacent or
                    // they repeat.
                    sValue = Convert.ToString(pRow[nFldIndex]);
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    // The first row's value becomes the first class, scored 0. On the text path
                    // the classes are replaced here, while the numeric path replaces them only
                    // after the scan.
                    pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Score = nScore, Class = sValue, Label = sValue });
                }

                // The scan continues from the first row. Each later row either widens the numeric
                // range or may start a new text class.
                while (pCursor.MoveNext())
                {
                    pRow = pCursor.Current;
                    if (isNumarical) {
                        if (nFieldType == ArcGIS.Core.Data.FieldType.Date)
                        {
                            // Null dates are left out of the range.
                            rValue = 0;
                            if (pRow[nFldIndex] != null)
                            {
                                DateTime dtValue = Convert.ToDateTime(pRow[nFldIndex]);
                                rValue = dtValue.Year;
                                if (bFirstRecord)
                                {
                                    rMin = rValue;
                                    rMax = rValue;
                                }
                                else
                                {
                                    if (rValue < rMin)
                                        rMin = rValue;
                                    if (rValue > rMax)
                                        rMax = rValue;
                                }
                                bFirstRecord = false;
                            }
                        }
                        else
                        {
                            rValue = Convert.ToDouble(pRow[nFldIndex]);
                            if (rValue < rMin)
                                rMin = rValue;
                            if (rValue > rMax)
                                rMax = rValue;
                        }
                    }
                    else {
                        // Text values are compared with the previous row only, as strings, and the
                        // comparison is case-sensitive.
                        string sCurrentValue = Convert.ToString(pRow[nFldIndex]);
                        if (sCurrentValue != sValue)
                        {
                            sValue = sCurrentValue;
                            // Text class scores go 0, 1, 2 and so on in sorted order, capped at
                            // 10. The 12th and later distinct values all score 10.
                            nScore++;
                            if (nScore > 10)
                                nScore = 10;
                            pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Score = nScore, Class = sValue, Label = sValue });
                        }
                    }
                }

                // Numeric classes are rebuilt only when the values span a range. If every value is
                // equal, Classes keeps whatever it held before.
                if (rMax > rMin)
                {
                    pClassifyInfo.Classes = new List<ClassInfo>();
                    // The loop starts at 1, so the first break lies one step above rMin. rMin
                    // itself still falls in the first class because matching uses <=.
                    for (int i = 1; i <= nClass; i++)
                    {
                        if (nFieldType == ArcGIS.Core.Data.FieldType.Date)
                        {
                            // Date scores run in reverse so the earliest years score highest. For
                            // years 1950 to 2000 and nClass 5, the breaks are 1960, 1970, 1980,
                            // 1990, 2000 with scores 10, 8, 6, 4, 2.
                            nScore = (nClass - i+1) * 10 / nClass;
                        }
                        else
                            nScore = i * 10 / nClass;

                        if (nScore > 10)
                            nScore = 10;
                        // Breaks are equal steps from rMin. For an integer field from 0 to 3 with
                        // nClass 5, the raw breaks 0.6, 1.2, 1.8, 2.4, 3 round to 1, 1, 2, 2, 3.
                        rBreak = rMin + i * (rMax - rMin) / nClass;
                        // Before rounding, the last break equals rMax, so the largest value falls
                        // in the last class unless rounding moves that break below it.
                        if (bInteger)
                            rBreak = Math.Round(rBreak, 0);
                        else
                            rBreak = Math.Round(rBreak, 4);
                        pClassifyInfo.Classes.Add(new ClassInfo { ID = pClassifyInfo.ID.ToString(), Score = nScore, Breaker = rBreak, Label = "<" + rBreak.ToString() });
                    }
                }
                // The field type is stored so later runs know how the classes were built.
                pClassifyInfo.FieldType = (int)nFieldType;

                // Returns true even when the numeric classes were left unchanged because every
                // value was equal.
                return true;
            });
        }
                
        /// <summary>
        /// Same as CreateLayerClassification, but for a standalone table.
        /// </summary>
        private static async Task<bool> CreateTableClassification(StandaloneTable pTable, COFItemInfo pClassifyInfo, int nClass, string sField)
        {
            if (string.IsNullOrEmpty(sField))
                return false;
            return await QueuedTask.Run(async () =>
            {
                Table pFeatureClass = pTable.GetTable();
                if (pFeatureClass == null)
                    return false;
                // TableDefinition gives the table's field list, the same way
                // FeatureClassDefinition does for layers.
                TableDefinition pFeatureClassDefinition = pFeatureClass.GetDefinition();
                if (pFeatureClassDefinition == null)
                    return false;
                int nFldIndex = pFeatureClassDefinition.FindField(sField);
                if (nFldIndex == -1)
                    return false;
                // The field's declared type is passed on to decide numeric or distinct-value
                // handling.
                Field pField = pFeatureClassDefinition.GetFields()[nFldIndex];
                

                // The sorted cursor is positioned on its first row before it is handed on, just as
                // in the layer version.
                RowCursor pCursor = await LayerWrapper.Sort(pFeatureClass, sField);
                if (pCursor == null || !pCursor.MoveNext())
                    return false;
                return await CreateDataClassification(pCursor, pClassifyInfo, nClass, sField, pField.FieldType);
            });
        }

        /// <summary>
        /// Any failure in scoring, such as a dynamic value that cannot convert to double, yields 0
        /// rather than an exception.
        /// </summary>
        private static float GetCOFValue(COFItemInfo pCOFItemInfo, dynamic oValue)
        {
            try
            {
                // The null check comes before the unique and break branches, so with
                // ApplyNullValue set a null always gets NullValueScore times Weight, whatever the
                // classes hold.
                if(pCOFItemInfo.ApplyNullValue && oValue == null)
                {
                    // NullValueScore is used as it stands and is not looked up in the classes.
                    // Only Weight is applied to it.
                    return pCOFItemInfo.NullValueScore * pCOFItemInfo.Weight;
                }

                // UniqueValue, set by whichever classification built the classes, chooses text
                // matching or break matching.
                if (pCOFItemInfo.UniqueValue)
                {
                    // A null value here becomes "" through Convert.ToString, so it only matches a
                    // class whose Class is empty.
                    return GetUniqueValueCOF(pCOFItemInfo, Convert.ToString(oValue)) * pCOFItemInfo.Weight;
                }
                else
                {
                    if (oValue == null)
                    {
                        // Without ApplyNullValue, a null numeric value is scored as if it were 0.
                        return GetClassBreakCOF(pCOFItemInfo, 0) * pCOFItemInfo.Weight;
                    }
                    else
                        return GetClassBreakCOF(pCOFItemInfo, oValue) * pCOFItemInfo.Weight;
                }

            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Scores every value collected for one asset and returns the highest. oFieldValue receives
        /// the value that produced it. Ties keep the earlier value.
        /// </summary>
        private static float GetCOFValue(COFItemInfo pCOFItemInfo, List<dynamic> oValueList, ref dynamic oFieldValue)
        {
            try
            {
                // No values at all scores NullValueScore times Weight when ApplyNullValue is set,
                // and 0 otherwise. oFieldValue is cleared in both cases.
                if(oValueList == null || oValueList.Count < 1)
                {
                    // oFieldValue is set to null so the caller stores no stale value for an asset
                    // with nothing collected.
                    oFieldValue = null;
                    if(pCOFItemInfo.ApplyNullValue)
                    {
                        return pCOFItemInfo.NullValueScore * pCOFItemInfo.Weight;
                    }
                    return 0;
                }

                // rValue starts at 0, so a value only replaces oFieldValue when its weighted score
                // is above 0. If every value scores 0 or less, oFieldValue keeps what the caller
                // passed in.
                float rValue = 0;
                if (pCOFItemInfo.UniqueValue)
                {                    
                    int nCounter = 0;
                    foreach(var p in oValueList)
                    {                        
                        float rCurrentValue = rValue;
                        // In unique mode a null entry scores NullValueScore times Weight when
                        // ApplyNullValue is set, and otherwise is scored like the empty string.
                        if (p == null)
                        {
                            if(pCOFItemInfo.ApplyNullValue)
                                rCurrentValue = pCOFItemInfo.NullValueScore * pCOFItemInfo.Weight;
                            else
                                rCurrentValue = GetUniqueValueCOF(pCOFItemInfo, "") * pCOFItemInfo.Weight;
                        }
                        else
                        {
                            rCurrentValue = GetUniqueValueCOF(pCOFItemInfo, Convert.ToString(p)) * pCOFItemInfo.Weight;
                        }

                        nCounter++;
                        if (rCurrentValue > rValue)
                        {
                            rValue = rCurrentValue;
                            oFieldValue = p;
                        }else if (nCounter == 0)
                            oFieldValue = p;
                    }
                }
                else
                {
                    // Break mode keeps the highest weighted score. With breakers 2, 4, 6, 8, 10,
                    // scores 2 to 10 and Weight 1, the values 3 and 9 score 4 and 10, so 10 is
                    // returned and oFieldValue becomes 9.
                    foreach (var p in oValueList)
                    {
                        float rCurrentValue = rValue;
                        int nCounter = 0;
                        if (p == null)
                        {
                            if (pCOFItemInfo.ApplyNullValue)
                                rCurrentValue = pCOFItemInfo.NullValueScore * pCOFItemInfo.Weight;
                            else
                                rCurrentValue = GetClassBreakCOF(pCOFItemInfo, 0) * pCOFItemInfo.Weight;
                        }
                        else
                            rCurrentValue = GetClassBreakCOF(pCOFItemInfo, p) * pCOFItemInfo.Weight;

                        nCounter++;
                        if (rCurrentValue > rValue)
                        {
                            rValue = rCurrentValue;
                            oFieldValue = p;
                        }
                        else if (nCounter == 0)
                            oFieldValue = p;
                    }
                }
                // The returned score is already weighted, and RunLOFCOFAsync stores it as the
                // asset's Score with no further change.
                return rValue;

            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Uses the first class whose Class text equals the value exactly, with no trimming or case
        /// folding. Anything unmatched gets DefaultScore.
        /// </summary>
        private static float GetUniqueValueCOF(COFItemInfo pClassifyInfo, string sValue)
        {
            // DefaultScore is returned without Weight, and GetCOFValue multiplies by Weight
            // afterwards.
            float rCOFValue = pClassifyInfo.DefaultScore;            
            // A null Classes list throws here, and the catch in GetCOFValue turns that into 0.
            foreach (ClassInfo p in pClassifyInfo.Classes)
            {
                if (p.Class == sValue)
                {
                    // Amount is a running tally per class and is not reset here. RunLOFCOFAsync
                    // calls ResetAmountInfo before scoring so the counts cover one run only.
                    p.Amount++;
                    rCOFValue = p.Score;
                    break;
                }
            }

            return rCOFValue;
        }
        /// <summary>
        /// Classes are scanned in list order and the first breaker at or above the value wins, so
        /// breakers must be ascending. With breakers 2, 4, 6, 8, 10, a value of 5 takes the class
        /// with breaker 6, and a value of 12 falls through to DefaultScore.
        /// </summary>
        private static float GetClassBreakCOF(COFItemInfo pClassifyInfo, double rValue)
        {
            // Start from DefaultScore, so any value above the last breaker keeps it.
            float rCOFValue = pClassifyInfo.DefaultScore;
            // Errors while scanning, such as a null Classes list, are swallowed here and
            // DefaultScore is returned instead of 0.
            try { 
                foreach (ClassInfo p in pClassifyInfo.Classes)
                {
                    // Matching uses <=, even though the labels built in CreateDataClassification
                    // say "<".
                    if (rValue <= p.Breaker)
                    {
                        // Only the first matching class is counted for each value, so each scored
                        // value adds 1 to exactly one class.
                        p.Amount++;
                        rCOFValue = p.Score;
                        break;
                    }
                }
            }
            catch { }
            return rCOFValue;
        }

        /// <summary>
        /// Returns the distinct non-empty class names of a query item. It returns null for
        /// non-query items or items with no classes, and the caller then builds no ID sets.
        /// </summary>
        private static HashSet<string> GetLOFCOFQueryList(COFItemInfo pLOFCOFItem)
        {
            // A null item gives null before any set is built.
            if(pLOFCOFItem == null)
                return null;
            HashSet<string> pIDList = new HashSet<string>();
            // Only query items produce a set. For any other type the caller skips building query
            // ID sets.
            if (pLOFCOFItem.COFType != COFType.COF_QUERY)
                return null;
            if(pLOFCOFItem.Classes == null || pLOFCOFItem.Classes.Count < 1)
                return null;

            foreach (ClassInfo p in pLOFCOFItem.Classes)
            {
                // Classes with an empty name are left out, so no query is looked up under an empty
                // name.
                if (string.IsNullOrEmpty(p.Class))
                    continue;
                if (pIDList.Contains(p.Class))
                    continue;
                pIDList.Add(p.Class);
            }
            return pIDList;
        }

        /// <summary>
        /// Returns the name of the first selection, in class order, that contains the asset, or ""
        /// if there is none.
        /// </summary>
        private static string GetSelectionNameByAssetID(int nAssetType, string sAssetID, List<SelectionInfo> pSelectionInfos, COFItemInfo pCOFInfo)
        {
            // "" is the answer for an asset found in no listed selection, and also when pCOFInfo
            // is null.
            string sResult = "";

            if(pCOFInfo != null)
            {
                foreach (ClassInfo pName in pCOFInfo.Classes)
                {
                    // Classes are walked in their current order, with descending score after the
                    // sort above. A class with no saved selection of that name is skipped. An
                    // asset found in no selection yields "", which scores DefaultScore unless a
                    // class has empty Class.
                    SelectionInfo pSelInfo = pSelectionInfos.FirstOrDefault(p => p.Name == pName.Class);
                    if (pSelInfo == null)
                    {
                        continue;
                    }

                    // The test checks both the asset type and the ID, so an ID is matched only
                    // within the selection's entries for the active asset type.
                    if (pSelInfo.ContainsAsset(nAssetType, sAssetID))
                    {
                        return pSelInfo.Name;
                    }
                }
            }
            return sResult;
        }
        /// <summary>
        /// Query counterpart of GetSelectionNameByAssetID. It returns the first query, in class
        /// order, that contains the asset, or "" when none does or pCOFInfo is null.
        /// </summary>
        private static string GetQueryNameByAssetID(string sAssetID, List<QueryInfo> pQueryInfos, COFItemInfo pCOFInfo)
        {
            string sResult = "";
            if(pCOFInfo != null)
            {
                foreach (ClassInfo pName in pCOFInfo.Classes)
                {
                    // Same rule as for selections: the first class, in score order, whose query
                    // contains the asset decides the name.
                    QueryInfo pQueryInfo = pQueryInfos.FirstOrDefault(p => p.Name == pName.Class);

                    if (pQueryInfo == null)
                    {
                        continue;
                    }

                    // The test checks the ID alone, with no asset type, unlike the selection
                    // version.
                    if (pQueryInfo.ContainsAsset(sAssetID))
                    {
                        return pQueryInfo.Name;
                    }
                }
            }
            return sResult;
        }
        
        /// <summary>
        /// Scores one LOF or COF item for every asset in the item's scope and returns one COFResult
        /// per scored asset. It returns null when the registration or asset layer is missing.
        /// Errors inside the scan are shown and yield whatever was collected so far.
        /// </summary>
        public static async Task<List<COFResult>> RunLOFCOFAsync(BackgroundWorker worker, DoWorkEventArgs e, COFItemInfo pLOFCOFItem, bool bIsLOF = false)
        {
            // The registration supplies the asset type, the ID and install-year fields and the
            // reference year used throughout this method.
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return null;
            if (pLOFCOFItem.Classes == null || pLOFCOFItem.Classes.Count == 0)
            {
                // Builds default classes before scoring when the item has none. This is awaited,
                // unlike the bulk version in CalculateTotalLOFCOFAsync.
                await CreateClassification(pAssetReginfo.IsWater(), pLOFCOFItem);
            }
            FeatureLayer assetlayer = AssetModule.GetActiveAssetLayer();
            if (assetlayer == null)
            {
                // Missing asset data is reported with a plain message box, not ServiceModule, and
                // the method returns null rather than an empty list.
                System.Windows.Forms.MessageBox.Show("Could not open asset data.");
                return null;
            }
            // The asset type chooses the model asset kind, the list of queries and saved
            // selections, and the inspection source below.
            int nAssetType = pAssetReginfo.GetActiveAssetType();
            bool bHasModelData = false;
            WaterModelInfo pModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;                        
            bool bHasSavedSelections = false;
            // Filled only for selection items and read in the scoring loop. It stays empty for
            // every other type.
            List<SelectionInfo> pSelectionInfos = new List<SelectionInfo>();          
            bool bHasSavedQuery = false;
            List<QueryInfo> pQueryInfos = null;

            // This preparation runs before the QueuedTask: model handles for model items, loaded
            // selections for selection items, and query ID sets for query items.
            if (pLOFCOFItem.COFType == COFType.COF_MODEL)
            {
                if(pAssetReginfo.IsWater())
                {
                    // The water model is read from the ModelService singleton, and the sewer model
                    // is read in the else branch.
                    pModelInfo = ModelService.GetInstance().ModelInfo;
                    if(pModelInfo != null && pModelInfo.Pipes != null)
                    {
                        bHasModelData = pModelInfo.Pipes.Count > 0;
                    }
                }
                else
                {
                    pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pSWMMModelInfo != null && pSWMMModelInfo.Conduits != null)
                    {
                        bHasModelData = pSWMMModelInfo.Conduits.Count > 0;
                    }

                }
            }else if (pLOFCOFItem.COFType == COFType.COF_SELECTION){              
                // Each selection file is loaded by its name without extension. Files whose
                // SelectionInfo cannot be loaded are dropped without a message.
                string[] selectionFiles = CyneTra.Application.AssetService.GetInstance().GetSelectionFiles();
                if (selectionFiles != null && selectionFiles.Length != 0){

                    foreach (string filePath in selectionFiles)
                    {
                        string sName = Path.GetFileNameWithoutExtension(filePath);
                        if (string.IsNullOrEmpty(sName))
                        {
                            continue;
                        }
                        SelectionInfo pSelInfo = CyneTra.Application.AssetService.GetInstance().GetSelectionInfo(sName);
                        if (pSelInfo != null)
                        {
                            pSelectionInfos.Add(pSelInfo);
                        }
                    }
                    // bHasSavedSelections decides whether selection items produce rows at all in
                    // the scoring loop.
                    bHasSavedSelections = pSelectionInfos.Count > 0;

                    if (bHasSavedSelections)
                    {
                        if (pLOFCOFItem.Classes != null && pLOFCOFItem.Classes.Count > 0)
                        {
                            // Sorting classes by descending score makes GetSelectionNameByAssetID
                            // return the highest-scoring saved selection that contains the asset.
                            pLOFCOFItem.Classes = pLOFCOFItem.Classes.OrderByDescending(p => p.Score).ToList();
                        }
                    }
                }                    
            }else if(pLOFCOFItem.COFType == COFType.COF_QUERY)
            {               
                // pQueryInfos is kept for the scoring loop, where each asset is tested against it
                // through GetQueryNameByAssetID.
                pQueryInfos = CyneTra.Application.AssetService.GetInstance().GetQueryInfos(nAssetType);
                bHasSavedQuery = (pQueryInfos != null && pQueryInfos.Count > 0);
                if(bHasSavedQuery)
                {
                    // Only queries named in this item's classes get their asset ID sets built,
                    // which avoids evaluating unused queries.
                    HashSet<string> pQueryIDList = GetLOFCOFQueryList(pLOFCOFItem);
                    if (pQueryIDList != null)
                    {
                        foreach (QueryInfo pQueryInfo in pQueryInfos)
                        {
                            if (pQueryIDList != null)
                            {
                                if (!pQueryIDList.Contains(pQueryInfo.Name))
                                {
                                    continue;
                                }
                            }
                            // Each used query's ID set is built once here, before the asset loop,
                            // and stored on the QueryInfo for the per-asset test.
                            pQueryInfo.AssetIDSet = await AssetModule.GetNestedQueryIDSet(pQueryInfo, "");
                        }
                    }
                    if(pLOFCOFItem.Classes != null && pLOFCOFItem.Classes.Count > 0)
                    {
                        // Same ordering for queries: the highest-scoring matching query name is
                        // the one reported.
                        pLOFCOFItem.Classes = pLOFCOFItem.Classes.OrderByDescending(p => p.Score).ToList();
                    }
                }
            }
                        
            // The definition is read before the QueuedTask and used inside it to find the ID,
            // length and value fields.
            FeatureClassDefinition pAssetDefinition = await LayerWrapper.GetFeatureClassDefinition(assetlayer);
            List<COFResult> pRiskList = new List<COFResult>();            
            // Set only when Age falls back to the install year field. It makes the attribute
            // branch turn years into ages.
            bool bCalculateAgeValue = false;
            // Ages are counted from the registration's ReferenceYear, not from the current date,
            // so rerunning in a later year gives the same ages.
            int nCurrentYear = pAssetReginfo.ReferenceYear;
            string sInstallYrFld = pAssetReginfo.GetActiveAssetInstallYrField();
            try
            {
                
                await QueuedTask.Run(async () =>
                {
                    // An ID field missing from the schema gives -1. Every asset then has an empty
                    // ID and is skipped, so the result is empty.
                    int nAssetIDField = pAssetDefinition.FindField(pAssetReginfo.GetActiveAssetIDField());
                    int nLengthField = -1;
                    if (!bIsLOF)
                    {
                        if (!string.IsNullOrEmpty(pAssetReginfo.LayerMappingInfo(nAssetType).LengthField))
                        {
                            nLengthField = pAssetDefinition.FindField(pAssetReginfo.LayerMappingInfo(nAssetType).LengthField);
                        }
                        // Length field lookup order: the mapped length field, then "Length", then
                        // "SHAPE_Length", then the definition's own length field. Failure of the
                        // last lookup is ignored, leaving -1. Only COF runs look for it.
                        if (nLengthField < 0)
                            nLengthField = pAssetDefinition.FindField("Length");
                        if (nLengthField < 0)
                            nLengthField = pAssetDefinition.FindField("SHAPE_Length");
                        try
                        {                            
                            if (nLengthField < 0)
                                nLengthField = pAssetDefinition.FindField(pAssetDefinition.GetLengthField());
                        }
                        catch{ }
                    }
                    // Reset before the type-specific setup, so a stale index never leaks into
                    // non-attribute types. ResetAmountInfo clears the per-class tallies for this
                    // run.
                    pLOFCOFItem.FieldIndex = -1;
                    pLOFCOFItem.ResetAmountInfo();
                                       
                    // Spatial items first scan the named layer and record, for each asset, the
                    // features near it or crossing it.
                    if (pLOFCOFItem.COFType == COFType.COF_PROXIMITY || pLOFCOFItem.COFType == COFType.COF_INTERSECTION)
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.LayerName))
                        {
                            // Requires an active map view. The first feature layer matching the
                            // name, searched recursively, is used.
                            FeatureLayer pSpatialLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(pLOFCOFItem.LayerName, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (pSpatialLayer == null)
                            {
                                ServiceModule.ShowMsg("Could not find layer '" + pLOFCOFItem.LayerName + "'.", MessageCategory.Warning, null);
                                // Returning here ends the QueuedTask with an empty result list,
                                // not null.
                                return;
                            }
                            // -1 means that no value field is used and the item scores distance or
                            // crossing.
                            int nValueFieldIndex = -1;
                            if (!string.IsNullOrEmpty(pLOFCOFItem.FieldName))
                            {
                                nValueFieldIndex = await LayerWrapper.FindFieldAsync(pSpatialLayer, pLOFCOFItem.FieldName);
                                if (nValueFieldIndex < 0)
                                {
                                    ServiceModule.ShowMsg("Could not find field '" + pLOFCOFItem.FieldName + "' in layer '" + pLOFCOFItem.LayerName + "'.", MessageCategory.Warning, null);
                                    return;
                                }
                            }
                            int nSpatialCount = 0;
                            int nSpatialCounter = 0;
                            RowCursor pSpatialCursor;
                            // The same WhereClause is used for both the search and the count, so
                            // the progress percentage is measured against the same set of
                            // features.
                            if (string.IsNullOrEmpty(pLOFCOFItem.WhereClause))
                            {
                                pSpatialCursor =  pSpatialLayer.Search();
                                // Progress for the spatial pass is computed against this count. A
                                // stale count can push the percentage past 100.
                                nSpatialCount = (int)await LayerWrapper.GetCount(pSpatialLayer);
                            }
                            else
                            {
                                pSpatialCursor = await LayerWrapper.Search(pSpatialLayer, pLOFCOFItem.WhereClause, "");
                                nSpatialCount = (int)await LayerWrapper.GetCount(pSpatialLayer, pLOFCOFItem.WhereClause);
                            }
                            Dictionary<string, SpatialFeature> pSpatialDictionary = new Dictionary<string, SpatialFeature>();
                            // When there is no cursor or the count is zero, the pass is skipped.
                            // SpatialFeatures is then an empty dictionary, and every asset takes
                            // the not-reached branch.
                            if (pSpatialCursor != null && nSpatialCount > 0)
                            {
                                while (pSpatialCursor.MoveNext())
                                {
                                    nSpatialCounter++;
                                    if (worker != null)
                                    {
                                        if (worker.CancellationPending)
                                        {
                                            // Cancelling the spatial pass returns at once, before
                                            // SpatialFeatures is set, so the item keeps its old
                                            // spatial data.
                                            e.Cancel = true;
                                            return;
                                        }
                                        frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Geoprocessing on " + pLOFCOFItem.Name + "...";
                                        // Integer percent of spatial features done. For example, 3
                                        // of 8 gives 37.
                                        int percentComplete = 100 * nSpatialCounter / nSpatialCount;
                                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                                        {
                                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                                            worker.ReportProgress(percentComplete);
                                        }
                                    }
                                    dynamic pFieldValue = null;
                                    // Each spatial feature's shape is matched against the asset
                                    // layer, and the helpers add entries to pSpatialDictionary
                                    // under asset IDs that the scoring loop later looks up.
                                    Feature pSpatialRow = (Feature)pSpatialCursor.Current;
                                    // The feature's field value is read only when a value field
                                    // was found, and the helpers are told by a flag whether it is
                                    // present.
                                    if (nValueFieldIndex > -1)
                                        pFieldValue = pSpatialRow[nValueFieldIndex];
                                    if (pLOFCOFItem.COFType == COFType.COF_PROXIMITY)
                                        await GetWithinDistanceAssetAsync(worker, e, pSpatialDictionary, pSpatialRow.GetShape(), assetlayer, nAssetIDField, pLOFCOFItem.MaxDistance, (nValueFieldIndex > -1), pFieldValue);
                                    else
                                        await GetCrossingAssetAsync(pSpatialDictionary, pSpatialRow.GetShape(), assetlayer, nAssetIDField, (nValueFieldIndex > -1), pFieldValue);
                                    pFieldValue = null;
                                }
                                // Resets the high-water mark so the asset pass that follows can
                                // report progress from 0 again.
                                frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 0;
                            }
                            pLOFCOFItem.SpatialFeatures = pSpatialDictionary;
                        }
                    }
                    else if (pLOFCOFItem.COFType == COFType.COF_MODEL)
                    {
                        if (pAssetReginfo.IsWater())
                        {
                            // The model values for the chosen field, keyed by asset ID, come from
                            // the water or sewer model loaded before the task.
                            pLOFCOFItem.ExternalData = ModelWrapper.GetModelFieldValuePairs(pModelInfo, (WaterAssetType)nAssetType, pLOFCOFItem.FieldName);
                        }
                        else
                        {
                            pLOFCOFItem.ExternalData = ModelWrapper.GetModelFieldValuePairs(pSWMMModelInfo, (SewerAssetType)nAssetType, pLOFCOFItem.FieldName);
                        }
                        // Auto classes are built only when the item still has none after the call
                        // at the start of this method.
                        if (pLOFCOFItem.Classes == null || pLOFCOFItem.Classes.Count < 1)
                        {
                            if (pLOFCOFItem.ExternalData != null && pLOFCOFItem.ExternalData.Count > 0)
                            {
                                // Cast<double> requires every model value to be a boxed double.
                                // Any other numeric type throws, and the outer catch reports it.
                                double rMin = pLOFCOFItem.ExternalData.Values.Cast<double>().Min();
                                double rMax = pLOFCOFItem.ExternalData.Values.Cast<double>().Max();
                                // Auto classes from the model's own range apply only when the item
                                // still has no classes after CreateClassification at the start.
                                CreateClassification(pLOFCOFItem, rMin, rMax);
                            }
                        }                            
                    }else if (pLOFCOFItem.COFType == COFType.COF_SELECTION)
                    {                     
                    }
                    else if (pLOFCOFItem.COFType == COFType.COF_EXTERNAL_LAYER)
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.LayerName))
                        {
                            // The first feature layer with this name on the active map is used,
                            // found by a recursive search.
                            FeatureLayer pExternalLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(pLOFCOFItem.LayerName, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (pExternalLayer == null)
                            {
                                ServiceModule.ShowMsg("Could not find layer '" + pLOFCOFItem.LayerName + "'.", MessageCategory.Warning, null);
                                return;
                            }

                            // IDField on the external layer is matched against asset IDs, and the
                            // values of FieldName become ExternalData under those IDs.
                            pLOFCOFItem.ExternalData = await LayerWrapper.GetFieldValuePairs(pExternalLayer, pLOFCOFItem.IDField, pLOFCOFItem.FieldName);
                        }
                    }
                    else if (pLOFCOFItem.COFType == COFType.COF_EXTERNAL_TABLE)
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.LayerName))
                        {
                            // Standalone tables are looked up by name on the active map, and the
                            // first match is used.
                            StandaloneTable pExternalTable = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindStandaloneTables(pLOFCOFItem.LayerName).FirstOrDefault();
                            if (pExternalTable == null)
                            {
                                ServiceModule.ShowMsg("Could not find table '" + pLOFCOFItem.LayerName + "'.", MessageCategory.Warning, null);
                                return;
                            }

                            pLOFCOFItem.ExternalData = await LayerWrapper.GetFieldValuePairs(pExternalTable, pLOFCOFItem.IDField, pLOFCOFItem.FieldName);
                        }
                    }
                    else if (pLOFCOFItem.COFType == COFType.COF_INSPECTION)
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.FieldName))
                        {
                            // Inspection data is read only for asset types 8 and 0. For any other
                            // type ExternalData stays unset, and every asset is skipped.
                            if(nAssetType == 8)
                            {
                                List<Inspection> pIspList = AssetService.GetInstance().GetPipeInspectionData(true);
                                if(pIspList == null)
                                {
                                    ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Warning, null);
                                    return;
                                }
                                // Pipe inspections are keyed by their PipeID field, so those IDs
                                // must match the asset layer's IDs for any value to be found.
                                pLOFCOFItem.ExternalData = ExtensionMethod.GetListFieldValuePairs<Inspection>(pIspList, "PipeID", pLOFCOFItem.FieldName, true);
                            }else if(nAssetType == 0)
                            {
                                List<ManholeInspection> pIspList = AssetService.GetInstance().GetManholeInspectionData(true);
                                if (pIspList == null)
                                {
                                    ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Warning, null);
                                    return;
                                }
                                // Manhole inspections are keyed by their AssetId field instead.
                                pLOFCOFItem.ExternalData = ExtensionMethod.GetListFieldValuePairs<ManholeInspection>(pIspList, "AssetId", pLOFCOFItem.FieldName, true);
                            }
                        }
                    }
                    else if (pLOFCOFItem.COFType == COFType.COF_FAULTVIEW)
                    {
                        if (!string.IsNullOrEmpty(pLOFCOFItem.FieldName))
                        {
                            List<FaultViewPipe> pFVPipeList = AssetService.GetInstance().GetFaultViewPipes();
                            if (pFVPipeList == null)
                            {
                                ServiceModule.ShowMsg("DCI data is empty.", MessageCategory.Warning, null);
                                return;
                            }
                            // Fault view data is keyed by PipeID, the same key as pipe
                            // inspections.
                            pLOFCOFItem.ExternalData = ExtensionMethod.GetListFieldValuePairs<CyneTra.Core.Survey.FaultViewPipe>(pFVPipeList, "PipeID", pLOFCOFItem.FieldName, true);
                        }
                    }
                    else
                    {
                        // Every other type, attribute included, reads its value directly from the
                        // asset layer. FieldIndex stays -1 when the field name is empty or not
                        // found.
                        if (!string.IsNullOrEmpty(pLOFCOFItem.FieldName))
                        {
                            pLOFCOFItem.FieldIndex = pAssetDefinition.FindField(pLOFCOFItem.FieldName);
                            if(pLOFCOFItem.FieldIndex < 0)
                            {
                                // If there is no "Age" field, the install year field is used
                                // instead and the value is converted to an age below.
                                if(pLOFCOFItem.FieldName == "Age" && !string.IsNullOrEmpty(sInstallYrFld))
                                {
                                    pLOFCOFItem.FieldIndex = pAssetDefinition.FindField(sInstallYrFld);
                                    bCalculateAgeValue = (pLOFCOFItem.FieldIndex >= 0);
                                }
                            }
                        }
                    }
                    
                    // nCount is the divisor for progress, taken from the selection or from the
                    // whole layer depending on the scope.
                    int nCount = 0;
                    HashSet<string> pAssetList = null;
                    RowCursor pAssetCursor;
                    if (pLOFCOFItem.Scope == RiskScope.SELECTED)
                    {
                        long nSelectionCount = 0;
                        Selection pSelection = assetlayer.GetSelection();
                        nSelectionCount = pSelection.GetCount();
                        // The SELECTED scope falls back to all assets when nothing is selected.
                        if (pSelection != null && nSelectionCount > 0)
                        {                            
                            // A selection scope counts only the selected rows, so progress reaches
                            // 100 at the last selected asset.
                            pAssetCursor = await LayerWrapper.Search(pSelection, true);
                            nCount = (int)nSelectionCount;
                        }
                        else
                        {                            
                            pAssetCursor = await LayerWrapper.Search(assetlayer);
                            nCount = (int)await LayerWrapper.GetCount(assetlayer);
                        }
                    }else {
                        // For saved-selection and query scopes the whole layer is read and assets
                        // are filtered by ID below. If the saved selection or query is not found,
                        // pAssetList stays null and every asset is scored.
                        if (pLOFCOFItem.Scope == RiskScope.SAVED_SELECTION)
                        {
                            SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pLOFCOFItem.SavedSelection);
                            if (pSelInfo != null)
                            {
                                pAssetList = pSelInfo.GetAssetIDs(nAssetType);
                            }
                        }else if (pLOFCOFItem.Scope == RiskScope.QUERY)
                        {
                            QueryInfo pDataInfo = AssetService.GetInstance().GetQueryInfo(pLOFCOFItem.SavedQuery);
                            if (pDataInfo != null)
                            {
                                pAssetList = await AssetModule.GetNestedQueryIDSet(pDataInfo, "");
                            }
                        }
                                               
                        // For saved-selection and query scopes the count covers the whole layer,
                        // because the filtering happens per row below.
                        pAssetCursor = await LayerWrapper.Search(assetlayer);
                        nCount = (int)await LayerWrapper.GetCount(assetlayer);
                    }
                    // With no cursor or no rows, the task ends and the method returns an empty
                    // list.
                    if (pAssetCursor == null || nCount < 1)
                        return;
                    
                    int nCounter = 0;
                    while (pAssetCursor.MoveNext())
                    {
                        nCounter++;
                        if (worker != null)
                        {
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                break;
                            }
                            frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Calculating " + pLOFCOFItem.Name + "...";
                            // nCounter is raised before this point, so the last asset reports 100.
                            // For 4 assets the reports are 25, 50, 75 and 100.
                            int percentComplete = 100 * nCounter / nCount;
                            if(percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                            {
                                frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                                worker.ReportProgress(percentComplete);
                            }
                        }
                        Row pRow = pAssetCursor.Current;
                        // The ID value is cast directly to string. An empty or missing ID skips
                        // the row.
                        string sID = "";
                        if (nAssetIDField > -1)
                            sID = (string)pRow[nAssetIDField];
                        if (string.IsNullOrEmpty(sID))
                        {
                            continue;
                        }
                        // Assets outside the saved selection or query set are skipped entirely and
                        // produce no result row.
                        if (pAssetList != null && !pAssetList.Contains(sID))
                        {
                            continue;
                        }
                        double rLength = 0;
                        if (nLengthField > -1)
                        {
                            rLength = StringHandling.DBObj2Dbl(pRow[nLengthField]);
                        }
                        COFResult pRiskResult = new COFResult();
                        pRiskResult.AssetId = sID;

                        // rCOF stays 0 for any COFType with no case in the switch below, and the
                        // asset still gets a row with score 0.
                        float rCOF = 0;
                        switch (pLOFCOFItem.COFType)
                        {
                            case COFType.COF_ATTRIBUTE:                                
                                // A FieldIndex of -1 leaves Value null, and GetCOFValue then
                                // scores that null.
                                if (pLOFCOFItem.FieldIndex > -1)
                                {
                                    // With ApplyNullValue a null attribute is kept as null so
                                    // GetCOFValue applies NullValueScore. Without it, DBObj2Dbl
                                    // converts the null into a number.
                                    if (pLOFCOFItem.ApplyNullValue && pRow[pLOFCOFItem.FieldIndex] == null)
                                    {
                                        pRiskResult.Value = null;
                                    }
                                    else
                                    {
                                        if (pLOFCOFItem.UniqueValue)
                                        {
                                            // Unique attributes keep their text form so they can
                                            // match the Class strings exactly in
                                            // GetUniqueValueCOF.
                                            pRiskResult.Value = Convert.ToString(pRow[pLOFCOFItem.FieldIndex]);
                                        }
                                        else
                                        {
                                            double rValue = StringHandling.DBObj2Dbl(pRow[pLOFCOFItem.FieldIndex], true);
                                            pRiskResult.Value = rValue;
                                            if (bCalculateAgeValue) {
                                                // Age is the reference year minus the install year,
                                                // floored at 0. For example, 2020 - 1985 = 35, and
                                                // an install year after the reference year gives 0.
                                                pRiskResult.Value = nCurrentYear - rValue;
                                                if (pRiskResult.Value < 0)
                                                    pRiskResult.Value = 0;
                                            }
                                        }                                       
                                    }
                                }
                                // This is called for every attribute asset, even when Value stayed
                                // null, so the null rules in GetCOFValue apply.
                                rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value);
                                break;

                            case COFType.COF_PROXIMITY:                                
                                // Only assets recorded during the spatial pass take this branch.
                                // Every other asset goes to the not-reached branch below.
                                if (pLOFCOFItem.SpatialFeatures.ContainsKey(sID))
                                {
                                    if (!string.IsNullOrEmpty(pLOFCOFItem.FieldName))
                                    {
                                        List<dynamic> pValueList = null;
                                        dynamic pValue = null;
                                        // FeatureValue holds a list only when the field-based path
                                        // collected values. Otherwise the list stays null and
                                        // GetCOFValue treats it as having no values.
                                        if (pLOFCOFItem.SpatialFeatures[sID].FeatureValue != null && pLOFCOFItem.SpatialFeatures[sID].FeatureValue is List<dynamic>)
                                            pValueList = pLOFCOFItem.SpatialFeatures[sID].FeatureValue;
                                        rCOF = GetCOFValue(pLOFCOFItem, pValueList, ref pValue);
                                        pRiskResult.Value = pValue;
                                        pValueList = null;
                                        pValue = null;
                                    }
                                    else
                                    {
                                        // Without a value field, proximity scores the recorded
                                        // distance against the distance classes.
                                        pRiskResult.Value = pLOFCOFItem.SpatialFeatures[sID].Distance;
                                        // With MaxDistance 100, nClass 5 and Weight 1, a distance
                                        // of 35 falls in the class with breaker 40 and scores 8.
                                        rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value);
                                    }
                                }
                                else
                                {
                                    // Assets that no spatial feature reached get NullValueScore
                                    // times Weight when ApplyNullValue is set, and otherwise 0.
                                    pRiskResult.Value = null;
                                    if (pLOFCOFItem.ApplyNullValue)
                                        rCOF = pLOFCOFItem.NullValueScore * pLOFCOFItem.Weight;
                                    else
                                        rCOF = 0;
                                }
                                break;
                            case COFType.COF_INTERSECTION:                                
                                // Intersection follows proximity. Without a value field, a
                                // crossing asset is scored against the class for Value 1.
                                if (pLOFCOFItem.SpatialFeatures.ContainsKey(sID))
                                {
                                    if (!string.IsNullOrEmpty(pLOFCOFItem.FieldName))
                                    {
                                        List<dynamic> pValueList = null;
                                        dynamic pValue = null;
                                        if (pLOFCOFItem.SpatialFeatures[sID].FeatureValue != null && pLOFCOFItem.SpatialFeatures[sID].FeatureValue is List<dynamic>)
                                            pValueList = pLOFCOFItem.SpatialFeatures[sID].FeatureValue;
                                        rCOF = GetCOFValue(pLOFCOFItem, pValueList, ref pValue);
                                        pRiskResult.Value = pValue;
                                        pValueList = null;
                                        pValue = null;
                                    }
                                    else
                                    {
                                        pRiskResult.Value = 1;
                                        rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value);
                                    }
                                }
                                else
                                {
                                    pRiskResult.Value = null;
                                    if (pLOFCOFItem.ApplyNullValue)
                                        rCOF = pLOFCOFItem.NullValueScore * pLOFCOFItem.Weight;
                                    else
                                        rCOF = 0;
                                }
                                break;

                            case COFType.COF_SELECTION:
                                if (!bHasSavedSelections)
                                {
                                    // With no saved selections, no asset gets a result for this
                                    // item.
                                    continue;
                                }                                
                                // With classes A scored 3 and B scored 7 and the asset in both
                                // selections, the descending order reports B, which scores 7 times
                                // Weight.
                                pRiskResult.Value = GetSelectionNameByAssetID(nAssetType, sID, pSelectionInfos, pLOFCOFItem);
                                rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value);
                                break;

                            case COFType.COF_QUERY:
                                if (!bHasSavedQuery)
                                {
                                    continue;
                                }                                
                                // Same as for selections: the asset takes the name of the
                                // best-scoring query that holds it, or "" if none does.
                                pRiskResult.Value = GetQueryNameByAssetID(sID, pQueryInfos, pLOFCOFItem);
                                rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value);
                                break;
                            case COFType.COF_MODEL:
                            case COFType.COF_EXTERNAL_LAYER:
                            case COFType.COF_EXTERNAL_TABLE:
                            case COFType.COF_INSPECTION:
                            case COFType.COF_FAULTVIEW:
                                // Skipped assets add no row, so for these types the result can be
                                // shorter than the number of assets in scope.
                                if (pLOFCOFItem.ExternalData == null)
                                {
                                    continue;
                                }
                                // An asset missing from the external data is skipped unless
                                // ApplyNullValue is set, in which case it gets NullValueScore
                                // times Weight and a null value.
                                if (!pLOFCOFItem.ExternalData.ContainsKey(sID))
                                {
                                    if (!pLOFCOFItem.ApplyNullValue)
                                    {
                                        continue;
                                    }
                                    pRiskResult.Value = null;
                                    rCOF = pLOFCOFItem.NullValueScore * pLOFCOFItem.Weight;
                                }
                                else
                                {
                                    // The stored raw value is scored against the classes, so its
                                    // type must suit UniqueValue: text for unique classes, a
                                    // number for breaks.
                                    pRiskResult.Value = pLOFCOFItem.ExternalData[sID];
                                    rCOF = GetCOFValue(pLOFCOFItem, pRiskResult.Value);
                                }
                                break;
                        }

                        // Score holds the weighted item score, and Value holds the raw input that
                        // produced it.
                        pRiskResult.Score = rCOF;
                        pRiskList.Add(pRiskResult);
                    }
                });
            }catch(Exception f)
            {
                ServiceModule.ShowMsg(f.Message, MessageCategory.Information, null);
            }
            // Cancellation breaks out of the loop and still returns the partial list, so callers
            // should check e.Cancel.
            return pRiskList;
        }
         
        /// <summary>
        /// Reads one LOF or COF item from JSON. The file name, without extension, overrides any
        /// Name stored inside.
        /// </summary>
        private static COFItemInfo GetLOFCOFInfo(string sFile)
        {
            if (!File.Exists(sFile))
                return null;
            try { 
                string sName = Path.GetFileNameWithoutExtension(sFile);
                // The using block closes the file even when parsing throws, and the catch below
                // then shows the file path.
                using (StreamReader r = new StreamReader(sFile))
                {
                    string json = r.ReadToEnd();
                    // A JSON document that is just null deserializes to null, and that null is
                    // returned as it is.
                    COFItemInfo pInfo = JsonConvert.DeserializeObject<COFItemInfo>(json);
                    if (pInfo != null)
                        pInfo.Name = sName;
                    return pInfo;
                }
            }catch(Exception)
            {
                ServiceModule.ShowMsg("Could not read LOF/COF data. " + sFile, MessageCategory.Information, null);
                return null;
            }
        }

        /// <summary>
        /// Loads every LOF or COF item file for the active asset type, all enabled. Unreadable
        /// files are skipped after a message. It returns null when there are no files.
        /// </summary>
        public static List<COFItemInfo> GetLOFCOFInfoList(bool bIsLOF)
        {
            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return null;
            // The files are listed for the active asset type and for the LOF or COF kind chosen by
            // bIsLOF.
            string[] filePaths = CyneTra.Application.AssetService.GetInstance().GetAssetAnalysisFiles(pAssetReginfo.GetActiveAssetType(), (bIsLOF)?AssetNameType.LOF : AssetNameType.COF);
            if (filePaths == null || filePaths.Length < 1 )
                return null;
            List<COFItemInfo> pItemList = new List<COFItemInfo>();
            foreach (string filePath in filePaths)
            {
                if (string.IsNullOrEmpty(filePath))
                    continue;
                COFItemInfo pInfo = GetLOFCOFInfo(filePath);
                if (pInfo == null)
                    continue;
                // Enable is set to true on load whatever the file stores, so any filtering has to
                // happen after this call.
                pInfo.Enable = true;
                pItemList.Add(pInfo);
            }
            return pItemList;
        }

        /// <summary>
        /// Loads every item and then enables only those named in pFilterList, compared with exact
        /// case. For files A, B and C with the filter A and C, all three are returned and B is
        /// disabled.
        /// </summary>
        public static List<COFItemInfo> GetLOFCOFInfoList(bool bIsLOF, List<string> pFilterList)
        {
            List<COFItemInfo> pItemList = GetLOFCOFInfoList(bIsLOF);
            // A null filter leaves every item enabled. Otherwise only items whose names are in the
            // filter stay enabled.
            if (pFilterList != null && pItemList != null)
            {
                foreach (COFItemInfo p in pItemList)
                {
                    if (pFilterList.Contains(p.Name))
                        p.Enable = true;
                    else
                        p.Enable = false;
                }
            }
            return pItemList;
        }
                
        /// <summary>
        /// Builds one RiskResult per asset in the risk's scope, combining each item's stored
        /// per-asset scores into a total and into per-item slots. The item results come from
        /// GetResultDict and are not recalculated here.
        /// </summary>
        private static async Task<List<RiskResult>> CalculateTotalLOFCOFAsync(BackgroundWorker worker, DoWorkEventArgs e, List<COFItemInfo> pLOFCOFItems, RiskInfo pRiskInfo, bool bIsLOF = false, bool bUsePeakValue = false)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            // A null item list gives null before any classification or layer access.
            if (pAssetReginfo == null || pLOFCOFItems == null)return null;
            // Gives default classes to items that have none. The items' scores are then read from
            // their stored results.
            await EnforceClassificationAsync(pAssetReginfo.IsWater(), pLOFCOFItems);
            // The active asset layer supplies the rows that get a result, so the output follows
            // the current layer and not the items' stored asset IDs.
            FeatureLayer assetlayer = AssetModule.GetActiveAssetLayer();
            
            if (assetlayer == null)
            {
                System.Windows.Forms.MessageBox.Show("Could not open asset data.");
                return null;
            }
            int nAssetType = pAssetReginfo.GetActiveAssetType();
            FeatureClassDefinition pAssetDefinition = await LayerWrapper.GetFeatureClassDefinition(assetlayer);
            List<RiskResult> pRiskList = new List<RiskResult>();
            // An empty item list gives null here, after the layer checks, and RunRisk treats that
            // like a side that is missing.
            int nTotalCOF = pLOFCOFItems.Count;
            if (nTotalCOF <= 0)
                return null;

            try
            {
                await QueuedTask.Run(async () =>
                {
                    // As in RunLOFCOFAsync, an ID field missing from the schema makes every asset
                    // fail the empty-ID check below.
                    int nAssetIDField = pAssetDefinition.FindField(pAssetReginfo.GetActiveAssetIDField());
                    int nLengthField = -1;
                    if (!bIsLOF)
                    {
                        if (!string.IsNullOrEmpty(pAssetReginfo.LayerMappingInfo(nAssetType).LengthField))
                        {
                            nLengthField = pAssetDefinition.FindField(pAssetReginfo.LayerMappingInfo(nAssetType).LengthField);
                        }
                        
                        if (nLengthField < 0)
                            nLengthField = pAssetDefinition.FindField("Length");
                        if (nLengthField < 0)
                            nLengthField = pAssetDefinition.FindField("SHAPE_Length");
                        try
                        {
                            if (nLengthField < 0)
                                nLengthField = pAssetDefinition.FindField(pAssetDefinition.GetLengthField());
                        }
                        catch { }
                    }

                    HashSet<string> pAssetList = null;
                    int nCount = 0;
                    RowCursor pAssetCursor;
                    // Scope rules match RunLOFCOFAsync, but this uses the risk's own scope rather
                    // than the item's.
                    if (pRiskInfo.RiskScope == RiskScope.SELECTED)
                    {
                        long nSelectionCount = 0;
                        Selection pSelection = assetlayer.GetSelection();
                        nSelectionCount = pSelection.GetCount();
                        if (pSelection != null && nSelectionCount > 0)
                        {

                            pAssetCursor = await LayerWrapper.Search(pSelection, true);
                            nCount = (int)nSelectionCount;
                        }
                        else
                        {
                            pAssetCursor = await LayerWrapper.Search(assetlayer);
                            nCount = (int)await LayerWrapper.GetCount(assetlayer);
                        }
                    }else { 
                        if (pRiskInfo.RiskScope == RiskScope.SAVED_SELECTION)
                        {
                            SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pRiskInfo.SavedSelection);
                            if (pSelInfo != null) {
                                pAssetList = pSelInfo.GetAssetIDs(nAssetType);
                            }
                        }
                        else if (pRiskInfo.RiskScope == RiskScope.QUERY)
                        {
                            QueryInfo pDataInfo = AssetService.GetInstance().GetQueryInfo(pRiskInfo.SavedQuery);
                            if (pDataInfo != null)
                            {
                                pAssetList = await AssetModule.GetNestedQueryIDSet(pDataInfo, "");
                            }
                        }
                        pAssetCursor = await LayerWrapper.Search(assetlayer);
                        nCount = (int)await LayerWrapper.GetCount(assetlayer);
                    }
                    // With no cursor or no rows, the task ends and an empty list is returned.
                    if (pAssetCursor == null || nCount < 1)
                        return;
                    
                    // One result dictionary per item, at the same index as pLOFCOFItems, keyed by
                    // asset ID. The k loop below reads slot k-1 for column k.
                    Dictionary<string, COFResult>[] pResultDict = new Dictionary<string, COFResult>[nTotalCOF];
                    for (int k=0;k< pLOFCOFItems.Count; k++)
                    {
                        // Each item's stored results are read once, before the asset loop, so
                        // lookups are per asset by ID.
                        pResultDict[k] = pLOFCOFItems[k].GetResultDict();
                    }

                    int nCounter = 0;
                    while (pAssetCursor.MoveNext())
                    {
                        if (worker != null)
                        {
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                break;
                            }
                            frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Calculating " + ((bIsLOF) ? "LOF" : "COF") + "...";
                            // nCounter is raised after the percentage here, so progress lags one
                            // asset behind.
                            int percentComplete = 100 * nCounter / nCount;
                            if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                            {
                                frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                                worker.ReportProgress(percentComplete);
                            }
                        }

                        nCounter++;
                        Row pRow = pAssetCursor.Current;
                        // Assets with an empty ID get no row at all.
                        string sID = "";
                        if (nAssetIDField > -1)
                            sID = (string)pRow[nAssetIDField];
                        if (string.IsNullOrEmpty(sID))
                        {
                            continue;
                        }
                        // Assets outside the scope's ID set are skipped. When the saved selection
                        // or query is not found, the set stays null and every asset is kept.
                        if (pAssetList != null && !pAssetList.Contains(sID))
                        {
                            continue;
                        }
                        
                        // The length is read only for COF runs and stays 0 for LOF.
                        double rLength = 0;
                        if (nLengthField > -1)
                        {
                            rLength = StringHandling.DBObj2Dbl(pRow[nLengthField]);
                        }
                        // Every asset in scope gets a row, even when no item has a result for it.
                        RiskResult pRiskResult = new RiskResult();
                        pRiskResult.AssetId = sID;
                        pRiskResult.Length = rLength;

                        // k is 1-based so item k lands in slot LOFk or COFk. The first item fills
                        // LOF1/COF1. Items past the last case (40 for LOF, 60 for COF) still count
                        // toward the total but get no slot of their own.
                        for (int k=1; k<=pLOFCOFItems.Count; k++)
                        {
                            float rCOF = 0;
                            if (pResultDict[k - 1] != null && pResultDict[k - 1].ContainsKey(pRiskResult.AssetId))
                            {
                                // An asset with no entry in an item's results contributes 0 to
                                // both the total and that item's slot.
                                rCOF = pResultDict[k - 1][pRiskResult.AssetId].Score;                                
                            }                            
                            if (bIsLOF)
                            {
                                // Peak mode keeps the largest single item score, while sum mode
                                // adds them all. For item scores 3, 7 and 5, peak gives 7 and sum
                                // gives 15.
                                if (bUsePeakValue)
                                {
                                    if (pRiskResult.TotalLOF < rCOF)
                                        pRiskResult.TotalLOF = rCOF;
                                }
                                else
                                {
                                    pRiskResult.TotalLOF += rCOF;
                                }
                            }
                            else
                            {
                                if (bUsePeakValue)
                                {
                                    if (pRiskResult.COF < rCOF)
                                        pRiskResult.COF = rCOF;
                                }
                                else
                                {
                                    pRiskResult.COF += rCOF;
                                }
                            }
                                
                            if (bIsLOF)
                                switch (k)
                                {
                                    // Slot k holds item k's own score, while the total above
                                    // combines all items, by sum or by peak.
                                    case 1:
                                        pRiskResult.LOF1 = rCOF;
                                        break;
                                    case 2:
                                        pRiskResult.LOF2 = rCOF;
                                        break;
                                    case 3:
                                        pRiskResult.LOF3 = rCOF;
                                        break;
                                    case 4:
                                        pRiskResult.LOF4 = rCOF;
                                        break;
                                    case 5:
                                        pRiskResult.LOF5 = rCOF;
                                        break;
                                    case 6:
                                        pRiskResult.LOF6 = rCOF;
                                        break;
                                    case 7:
                                        pRiskResult.LOF7 = rCOF;
                                        break;
                                    case 8:
                                        pRiskResult.LOF8 = rCOF;
                                        break;
                                    case 9:
                                        pRiskResult.LOF9 = rCOF;
                                        break;
                                    case 10:
                                        pRiskResult.LOF10 = rCOF;
                                        break;
                                    case 11:
                                        pRiskResult.LOF11 = rCOF;
                                        break;
                                    case 12:
                                        pRiskResult.LOF12 = rCOF;
                                        break;
                                    case 13:
                                        pRiskResult.LOF13 = rCOF;
                                        break;
                                    case 14:
                                        pRiskResult.LOF14 = rCOF;
                                        break;
                                    case 15:
                                        pRiskResult.LOF15 = rCOF;
                                        break;
                                    case 16:
                                        pRiskResult.LOF16 = rCOF;
                                        break;
                                    case 17:
                                        pRiskResult.LOF17 = rCOF;
                                        break;
                                    case 18:
                                        pRiskResult.LOF18 = rCOF;
                                        break;
                                    case 19:
                                        pRiskResult.LOF19 = rCOF;
                                        break;
                                    case 20:
                                        pRiskResult.LOF20 = rCOF;
                                        break;
                                    case 21:
                                        pRiskResult.LOF21 = rCOF;
                                        break;
                                    case 22:
                                        pRiskResult.LOF22 = rCOF;
                                        break;
                                    case 23:
                                        pRiskResult.LOF23 = rCOF;
                                        break;
                                    case 24:
                                        pRiskResult.LOF24 = rCOF;
                                        break;
                                    case 25:
                                        pRiskResult.LOF25 = rCOF;
                                        break;
                                    case 26:
                                        pRiskResult.LOF26 = rCOF;
                                        break;
                                    case 27:
                                        pRiskResult.LOF27 = rCOF;
                                        break;
                                    case 28:
                                        pRiskResult.LOF28 = rCOF;
                                        break;
                                    case 29:
                                        pRiskResult.LOF29 = rCOF;
                                        break;
                                    case 30:
                                        pRiskResult.LOF30 = rCOF;
                                        break;
                                    case 31:
                                        pRiskResult.LOF31 = rCOF;
                                        break;
                                    case 32:
                                        pRiskResult.LOF32 = rCOF;
                                        break;
                                    case 33:
                                        pRiskResult.LOF33 = rCOF;
                                        break;
                                    case 34:
                                        pRiskResult.LOF34 = rCOF;
                                        break;
                                    case 35:
                                        pRiskResult.LOF35 = rCOF;
                                        break;
                                    case 36:
                                        pRiskResult.LOF36 = rCOF;
                                        break;
                                    case 37:
                                        pRiskResult.LOF37 = rCOF;
                                        break;
                                    case 38:
                                        pRiskResult.LOF38 = rCOF;
                                        break;
                                    case 39:
                                        pRiskResult.LOF39 = rCOF;
                                        break;
                                    case 40:
                                        pRiskResult.LOF40 = rCOF;
                                        break;
                                }
                            else
                                switch (k)
                                {
                                    // COF has its own run of slots, and like LOF it only fills
                                    // slot k when a case for k exists.
                                    case 1:
                                        pRiskResult.COF1 = rCOF;
                                        break;
                                    case 2:
                                        pRiskResult.COF2 = rCOF;
                                        break;
                                    case 3:
                                        pRiskResult.COF3 = rCOF;
                                        break;
                                    case 4:
                                        pRiskResult.COF4 = rCOF;
                                        break;
                                    case 5:
                                        pRiskResult.COF5 = rCOF;
                                        break;
                                    case 6:
                                        pRiskResult.COF6 = rCOF;
                                        break;
                                    case 7:
                                        pRiskResult.COF7 = rCOF;
                                        break;
                                    case 8:
                                        pRiskResult.COF8 = rCOF;
                                        break;
                                    case 9:
                                        pRiskResult.COF9 = rCOF;
                                        break;
                                    case 10:
                                        pRiskResult.COF10 = rCOF;
                                        break;
                                    case 11:
                                        pRiskResult.COF11 = rCOF;
                                        break;
                                    case 12:
                                        pRiskResult.COF12 = rCOF;
                                        break;
                                    case 13:
                                        pRiskResult.COF13 = rCOF;
                                        break;
                                    case 14:
                                        pRiskResult.COF14 = rCOF;
                                        break;
                                    case 15:
                                        pRiskResult.COF15 = rCOF;
                                        break;
                                    case 16:
                                        pRiskResult.COF16 = rCOF;
                                        break;
                                    case 17:
                                        pRiskResult.COF17 = rCOF;
                                        break;
                                    case 18:
                                        pRiskResult.COF18 = rCOF;
                                        break;
                                    case 19:
                                        pRiskResult.COF19 = rCOF;
                                        break;
                                    case 20:
                                        pRiskResult.COF20 = rCOF;
                                        break;
                                    case 21:
                                        pRiskResult.COF21 = rCOF;
                                        break;
                                    case 22:
                                        pRiskResult.COF22 = rCOF;
                                        break;
                                    case 23:
                                        pRiskResult.COF23 = rCOF;
                                        break;
                                    case 24:
                                        pRiskResult.COF24 = rCOF;
                                        break;
                                    case 25:
                                        pRiskResult.COF25 = rCOF;
                                        break;
                                    case 26:
                                        pRiskResult.COF26 = rCOF;
                                        break;
                                    case 27:
                                        pRiskResult.COF27 = rCOF;
                                        break;
                                    case 28:
                                        pRiskResult.COF28 = rCOF;
                                        break;
                                    case 29:
                                        pRiskResult.COF29 = rCOF;
                                        break;
                                    case 30:
                                        pRiskResult.COF30 = rCOF;
                                        break;
                                    case 31:
                                        pRiskResult.COF31 = rCOF;
                                        break;
                                    case 32:
                                        pRiskResult.COF32 = rCOF;
                                        break;
                                    case 33:
                                        pRiskResult.COF33 = rCOF;
                                        break;
                                    case 34:
                                        pRiskResult.COF34 = rCOF;
                                        break;
                                    case 35:
                                        pRiskResult.COF35 = rCOF;
                                        break;
                                    case 36:
                                        pRiskResult.COF36 = rCOF;
                                        break;
                                    case 37:
                                        pRiskResult.COF37 = rCOF;
                                        break;
                                    case 38:
                                        pRiskResult.COF38 = rCOF;
                                        break;
                                    case 39:
                                        pRiskResult.COF39 = rCOF;
                                        break;
                                    case 40:
                                        pRiskResult.COF40 = rCOF;
                                        break;
                                    case 41:
                                        pRiskResult.COF41 = rCOF;
                                        break;
                                    case 42:
                                        pRiskResult.COF42 = rCOF;
                                        break;
                                    case 43:
                                        pRiskResult.COF43 = rCOF;
                                        break;
                                    case 44:
                                        pRiskResult.COF44 = rCOF;
                                        break;
                                    case 45:
                                        pRiskResult.COF45 = rCOF;
                                        break;
                                    case 46:
                                        pRiskResult.COF46 = rCOF;
                                        break;
                                    case 47:
                                        pRiskResult.COF47 = rCOF;
                                        break;
                                    case 48:
                                        pRiskResult.COF48 = rCOF;
                                        break;
                                    case 49:
                                        pRiskResult.COF49 = rCOF;
                                        break;
                                    case 50:
                                        pRiskResult.COF50 = rCOF;
                                        break;
                                    case 51:
                                        pRiskResult.COF51 = rCOF;
                                        break;
                                    case 52:
                                        pRiskResult.COF52 = rCOF;
                                        break;
                                    case 53:
                                        pRiskResult.COF53 = rCOF;
                                        break;
                                    case 54:
                                        pRiskResult.COF54 = rCOF;
                                        break;
                                    case 55:
                                        pRiskResult.COF55 = rCOF;
                                        break;
                                    case 56:
                                        pRiskResult.COF56 = rCOF;
                                        break;
                                    case 57:
                                        pRiskResult.COF57 = rCOF;
                                        break;
                                    case 58:
                                        pRiskResult.COF58 = rCOF;
                                        break;
                                    case 59:
                                        pRiskResult.COF59 = rCOF;
                                        break;
                                    case 60:
                                        pRiskResult.COF60 = rCOF;
                                        break;
                                }
                        }
                        // Rows are added in cursor order, one for each asset that passed the ID
                        // and scope checks.
                        pRiskList.Add(pRiskResult);
                    }
                });
            }
            catch(Exception f)
            {
                ServiceModule.ShowMsg(f.Message, MessageCategory.Information, null);
            }
            // A cancelled run returns the rows built before cancellation, and an exception returns
            // the rows built before it was shown.
            return pRiskList;
        }
        /// <summary>
        /// Synchronous entry point for the async total calculation. It shows a wait cursor and
        /// returns null on any failure.
        /// </summary>
        public static List<RiskResult> CalculateTotalLOFCOF(BackgroundWorker worker, DoWorkEventArgs e, List<COFItemInfo> pLOFCOFItems, RiskInfo pRiskInfo, bool bIsLOF = false, bool bUsePeakValue = false)
        {
            // The wait cursor is set before the task starts, and the finally block restores it.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                
                Task<List<RiskResult>> task = CalculateTotalLOFCOFAsync(worker, e, pLOFCOFItems, pRiskInfo, bIsLOF, bUsePeakValue);
                // Waits in 100 ms slices and pumps Windows Forms messages between them, so the UI
                // stays responsive while the async calculation runs on QueuedTask. Exceptions from
                // the task come out of Wait or Result as AggregateException and are shown by the
                // catch below.
                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // Result is read only after Wait has returned true, so it does not block at this
                // point.
                return task.Result;
            }
            catch(Exception ee)
            {
                ServiceModule.ShowMsg("Could not calculate COF. " + ee.Message, MessageCategory.Error, null);
                return null;
            }
            finally
            {
                // Restores the cursor on every path, including failure.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
                        
        }

        /// <summary>
        /// Reads a risk from JSON and names it after its file. It returns null and shows a message
        /// on any read or parse failure.
        /// </summary>
        public static RiskInfo GetRiskInfo(string sFile)
        {
            try { 
                // A missing file throws inside the try and ends in the read-failure message,
                // whereas GetLOFCOFInfo returns null without a message.
                string sName = Path.GetFileNameWithoutExtension(sFile);
                using (StreamReader r = new StreamReader(sFile))
                {
                    string json = r.ReadToEnd();
                    // The file name, without extension, overrides any Name stored in the JSON.
                    RiskInfo pInfo = JsonConvert.DeserializeObject<RiskInfo>(json);
                    if (pInfo != null)
                        pInfo.Name = sName;
                    return pInfo;
                }
            }catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read risk data. " + sFile, MessageCategory.Information, null);
                return null;
            }
        }

        /// <summary>
        /// Moves LOF and COF items embedded in an older risk into separate item files and name
        /// lists. The items' per-asset results are rebuilt from the risk's stored scores.
        /// </summary>
        private static void AutoCreateCOFLOF(int nAssetType, RiskInfo pRiskInfo)
        {
            if (pRiskInfo == null)
                return;
            bool bUpdate = false;
            if(pRiskInfo.LOFItems != null && pRiskInfo.LOFItems.Count > 0)
            {
                // Items are migrated only once. A risk that already has LOFList keeps it, and its
                // embedded items are just cleared.
                if (pRiskInfo.LOFList == null) {
                    // The risk's stored results are the source of every migrated item's per-asset
                    // scores.
                    List<RiskResult> pResults = pRiskInfo.RiskResults;
                    pRiskInfo.LOFList = new List<string>();
                    string sDir = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(nAssetType, AssetNameType.LOF, true);
                    // i is 1-based so that it lines up with the LOFi slot numbers and the
                    // positions in the input values.
                    for (int i = 1; i <= pRiskInfo.LOFItems.Count; i++)
                    {
                        COFItemInfo p = pRiskInfo.LOFItems[i - 1];
                        // Unnamed items are skipped but keep their position, so each later item
                        // still reads slot i from its own place in LOFItems.
                        if (p == null || string.IsNullOrEmpty(p.Name))
                        {
                            continue;
                        }
                        // The file path is used only to test whether the item already exists.
                        string sFileName = Path.Combine(sDir, p.Name + ".json");

                        pRiskInfo.LOFList.Add(pRiskInfo.LOFItems[i - 1].Name);
                        bUpdate = true;

                        // An existing item file is never overwritten, but its name still goes into
                        // the list.
                        if (File.Exists(sFileName))
                            continue;
                        // With no stored results, the item is saved without a Results list.
                        if (pResults != null && pResults.Count > 0)
                        {
                            foreach (RiskResult p1 in pResults)
                            {
                                if (p1 == null || string.IsNullOrEmpty(p1.AssetId))
                                {
                                    continue;
                                }
                                // Results is created on first use, so an item whose results all
                                // lack an asset ID is saved with null Results.
                                if (p.Results == null)
                                    p.Results = new List<COFResult>();
                                COFResult p2 = new COFResult();
                                p2.AssetId = p1.AssetId;
                                // Input values are positional, so entry i-1 belongs to item i. A
                                // shorter array leaves Value unset.
                                if (p1.LOFInputValue().Length >= i)
                                    p2.Value = p1.LOFInputValue()[i - 1];
                                float rScore = 0;
                                // Scores are copied from slot LOFi. Items past 40 keep 0.
                                switch (i)
                                {
                                    case 1:
                                        rScore = p1.LOF1;
                                        break;
                                    case 2:
                                        rScore = p1.LOF2;
                                        break;
                                    case 3:
                                        rScore = p1.LOF3;
                                        break;
                                    case 4:
                                        rScore = p1.LOF4;
                                        break;
                                    case 5:
                                        rScore = p1.LOF5;
                                        break;
                                    case 6:
                                        rScore = p1.LOF6;
                                        break;
                                    case 7:
                                        rScore = p1.LOF7;
                                        break;
                                    case 8:
                                        rScore = p1.LOF8;
                                        break;
                                    case 9:
                                        rScore = p1.LOF9;
                                        break;
                                    case 10:
                                        rScore = p1.LOF10;
                                        break;
                                    case 11:
                                        rScore = p1.LOF11;
                                        break;
                                    case 12:
                                        rScore = p1.LOF12;
                                        break;
                                    case 13:
                                        rScore = p1.LOF13;
                                        break;
                                    case 14:
                                        rScore = p1.LOF14;
                                        break;
                                    case 15:
                                        rScore = p1.LOF15;
                                        break;
                                    case 16:
                                        rScore = p1.LOF16;
                                        break;
                                    case 17:
                                        rScore = p1.LOF17;
                                        break;
                                    case 18:
                                        rScore = p1.LOF18;
                                        break;
                                    case 19:
                                        rScore = p1.LOF19;
                                        break;
                                    case 20:
                                        rScore = p1.LOF20;
                                        break;
                                    case 21:
                                        rScore = p1.LOF21;
                                        break;
                                    case 22:
                                        rScore = p1.LOF22;
                                        break;
                                    case 23:
                                        rScore = p1.LOF23;
                                        break;
                                    case 24:
                                        rScore = p1.LOF24;
                                        break;
                                    case 25:
                                        rScore = p1.LOF25;
                                        break;
                                    case 26:
                                        rScore = p1.LOF26;
                                        break;
                                    case 27:
                                        rScore = p1.LOF27;
                                        break;
                                    case 28:
                                        rScore = p1.LOF28;
                                        break;
                                    case 29:
                                        rScore = p1.LOF29;
                                        break;
                                    case 30:
                                        rScore = p1.LOF30;
                                        break;
                                    case 31:
                                        rScore = p1.LOF31;
                                        break;
                                    case 32:
                                        rScore = p1.LOF32;
                                        break;
                                    case 33:
                                        rScore = p1.LOF33;
                                        break;
                                    case 34:
                                        rScore = p1.LOF34;
                                        break;
                                    case 35:
                                        rScore = p1.LOF35;
                                        break;
                                    case 36:
                                        rScore = p1.LOF36;
                                        break;
                                    case 37:
                                        rScore = p1.LOF37;
                                        break;
                                    case 38:
                                        rScore = p1.LOF38;
                                        break;
                                    case 39:
                                        rScore = p1.LOF39;
                                        break;
                                    case 40:
                                        rScore = p1.LOF40;
                                        break;
                                }
                                // The copied score is the weighted score that the risk stored for
                                // this item, not a recalculated one.
                                p2.Score = rScore;
                                p.Results.Add(p2);

                            }
                        }

                        // LOF items are saved with false as the second argument and COF items with
                        // true.
                        CyneTra.Application.AssetService.GetInstance().SaveLOFCOFInfoToDB(nAssetType, false, p);
                    }
                }
                // Clearing the embedded items keeps them from being stored twice once the risk is
                // saved.
                pRiskInfo.LOFItems.Clear();
            }

            // COF items are migrated the same way, using the COF data folder and the COF slots.
            if (pRiskInfo.COFItems != null && pRiskInfo.COFItems.Count > 0)
            {
                if (pRiskInfo.COFList == null) {
                    List<RiskResult> pResults = pRiskInfo.RiskResults;
                    pRiskInfo.COFList = new List<string>();
                    string sDir = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(nAssetType, AssetNameType.COF, true);
                    for (int i = 1; i <= pRiskInfo.COFItems.Count; i++)
                    {
                        COFItemInfo p = pRiskInfo.COFItems[i - 1];
                        if (p == null || string.IsNullOrEmpty(p.Name))
                        {
                            continue;
                        }

                        string sFileName = Path.Combine(sDir, p.Name + ".json");

                        pRiskInfo.COFList.Add(pRiskInfo.COFItems[i - 1].Name);
                        bUpdate = true;

                        if (File.Exists(sFileName))
                            continue;
                        if (pResults != null && pResults.Count > 0)
                        {
                            foreach (RiskResult p1 in pResults)
                            {
                                if (p1 == null || string.IsNullOrEmpty(p1.AssetId))
                                {
                                    continue;
                                }
                                if (p.Results == null)
                                    p.Results = new List<COFResult>();
                                COFResult p2 = new COFResult();
                                p2.AssetId = p1.AssetId;
                                // COF input values are positional too: entry i-1 belongs to COF
                                // item i.
                                if (p1.COFInputValue().Length >= i)
                                    p2.Value = p1.COFInputValue()[i - 1];
                                float rScore = 0;
                                // Scores are copied from slot COFi. Items past 40 keep 0, even
                                // though results hold up to 60 COF slots.
                                switch (i)
                                {
                                    case 1:
                                        rScore = p1.COF1;
                                        break;
                                    case 2:
                                        rScore = p1.COF2;
                                        break;
                                    case 3:
                                        rScore = p1.COF3;
                                        break;
                                    case 4:
                                        rScore = p1.COF4;
                                        break;
                                    case 5:
                                        rScore = p1.COF5;
                                        break;
                                    case 6:
                                        rScore = p1.COF6;
                                        break;
                                    case 7:
                                        rScore = p1.COF7;
                                        break;
                                    case 8:
                                        rScore = p1.COF8;
                                        break;
                                    case 9:
                                        rScore = p1.COF9;
                                        break;
                                    case 10:
                                        rScore = p1.COF10;
                                        break;
                                    case 11:
                                        rScore = p1.COF11;
                                        break;
                                    case 12:
                                        rScore = p1.COF12;
                                        break;
                                    case 13:
                                        rScore = p1.COF13;
                                        break;
                                    case 14:
                                        rScore = p1.COF14;
                                        break;
                                    case 15:
                                        rScore = p1.COF15;
                                        break;
                                    case 16:
                                        rScore = p1.COF16;
                                        break;
                                    case 17:
                                        rScore = p1.COF17;
                                        break;
                                    case 18:
                                        rScore = p1.COF18;
                                        break;
                                    case 19:
                                        rScore = p1.COF19;
                                        break;
                                    case 20:
                                        rScore = p1.COF20;
                                        break;
                                    case 21:
                                        rScore = p1.COF21;
                                        break;
                                    case 22:
                                        rScore = p1.COF22;
                                        break;
                                    case 23:
                                        rScore = p1.COF23;
                                        break;
                                    case 24:
                                        rScore = p1.COF24;
                                        break;
                                    case 25:
                                        rScore = p1.COF25;
                                        break;
                                    case 26:
                                        rScore = p1.COF26;
                                        break;
                                    case 27:
                                        rScore = p1.COF27;
                                        break;
                                    case 28:
                                        rScore = p1.COF28;
                                        break;
                                    case 29:
                                        rScore = p1.COF29;
                                        break;
                                    case 30:
                                        rScore = p1.COF30;
                                        break;
                                    case 31:
                                        rScore = p1.COF31;
                                        break;
                                    case 32:
                                        rScore = p1.COF32;
                                        break;
                                    case 33:
                                        rScore = p1.COF33;
                                        break;
                                    case 34:
                                        rScore = p1.COF34;
                                        break;
                                    case 35:
                                        rScore = p1.COF35;
                                        break;
                                    case 36:
                                        rScore = p1.COF36;
                                        break;
                                    case 37:
                                        rScore = p1.COF37;
                                        break;
                                    case 38:
                                        rScore = p1.COF38;
                                        break;
                                    case 39:
                                        rScore = p1.COF39;
                                        break;
                                    case 40:
                                        rScore = p1.COF40;
                                        break;
                                }
                                p2.Score = rScore;
                                p.Results.Add(p2);

                            }
                        }

                        // Each COF item is saved as it is processed, so a failure partway leaves
                        // the earlier item files in place.
                        CyneTra.Application.AssetService.GetInstance().SaveLOFCOFInfoToDB(nAssetType, true, p);
                    }
                }
                pRiskInfo.COFItems.Clear();
            }
            // The risk is rewritten only when at least one item name was added.
            if (bUpdate)
                CyneTra.Application.AssetService.GetInstance().SaveRiskInfoToDB(pRiskInfo, false);            
        }

        /// <summary>
        /// A one-time upgrade of every stored risk for each asset type. It runs only while the
        /// database version is 4 or lower and marks the database as version 5 afterwards.
        /// </summary>
        public static void UpgradeAssetRiskDatabase()
        {
            try { 
                // With no open project there is nothing to upgrade, and the version is left as it
                // is.
                if (ProjectService.GetInstance() == null)
                    return;
                AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
                if (pAssetReginfo == null)
                    return;
                // Once the version is above 4 the upgrade never runs again.
                if (pAssetReginfo.DatabaseVersion > 4)
                    return;
                // The root asset folder must resolve before any asset type is scanned.
                string sAssetDir = AssetService.GetInstance().GetAssetDataPath(false);
                if (string.IsNullOrEmpty(sAssetDir))
                    return;
                int nFrom = 0;
                int nTo = 0;
                if (pAssetReginfo.IsWater())
                {
                    nFrom = 0;
                    // Asset types 0 to 5 are scanned for water and 0 to 8 otherwise, both
                    // inclusive.
                    nTo = 5;
                }
                else
                {
                    nFrom = 0;
                    nTo = 8;
                }
                string sAssetSubDir = "";
                // Asset types are scanned by number, and each number's data folder and Risk
                // subfolder must exist.
                for (int i = nFrom; i <= nTo; i++)
                {
                    sAssetSubDir = AssetService.GetInstance().GetAssetDataPath(i, false);
                    if (string.IsNullOrEmpty(sAssetSubDir))
                        continue;
                    if (!Directory.Exists(sAssetSubDir))
                        continue;
                    string sRiskDir = Path.Combine(sAssetSubDir, "Risk");
                    // Asset types without a Risk folder are skipped.
                    if (!Directory.Exists(sRiskDir))
                        continue;
                    // Risk files are listed by the service for this asset type, not read directly
                    // from the Risk folder.
                    string[] filePaths = CyneTra.Application.AssetService.GetInstance().GetAssetAnalysisFiles(i, AssetNameType.Risk);
                    if (filePaths == null || filePaths.Length < 1)
                        continue;
                    foreach (string filePath in filePaths)
                    {
                        if (string.IsNullOrEmpty(filePath))
                        {
                            continue;
                        }

                        if (!File.Exists(filePath))
                        {
                            continue;
                        }
                        // An unreadable risk shows a message from GetRiskInfo and is skipped
                        // without stopping the other risks.
                        RiskInfo p = GetRiskInfo(filePath);
                        if (p == null)
                        {
                            continue;
                        }
                        // AutoCreateCOFLOF saves the risk only when it added an item name, so
                        // risks that were already migrated are not rewritten.
                        AutoCreateCOFLOF(i, p);
                        
                    }

                }

                // The version is raised even when some risk files could not be read, so those
                // files are not retried.
                pAssetReginfo.DatabaseVersion = 5;
                // The registration is saved with the new version so the upgrade is not repeated on
                // the next load.
                CyneTra.Application.AssetService.GetInstance().SaveAssetRegInfo("");
            }catch(Exception e)
            {
                // Any failure leaves the version unchanged, so the upgrade runs again next time.
                ServiceModule.ShowMsg("Error on upgrading database on LOF/COF: " + e.Message, MessageCategory.Information, null);
            }
        }
    }
}
