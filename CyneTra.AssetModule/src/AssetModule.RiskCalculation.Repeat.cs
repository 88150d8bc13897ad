/*
 * Turns per-asset likelihood-of-failure (LOF) and consequence-of-failure (COF) results into risk
 * scores and risk levels, and opens the rehabilitation decision tree for the active asset type.
 * CalculateRisk joins COF rows to LOF rows by AssetId. LOF comes either from the supplied GIS
 * results or from machine-learning predictions fetched from AssetService, and the risk score is a
 * weighted sum or a weighted product of COF and LOF. Each asset then gets a level by one of three
 * schemes chosen by RiskCaculationMethod: rank or absolute thresholds, fifths of the normalised
 * score, or a 5×5 LOF/COF matrix built from the RiskInfo's RiskMatrices. Any exception yields
 * null, and the wait cursor set at the start is restored on every exit. LaunchRehabDecisionTree
 * checks the active asset type, then either creates a new decision-tree analysis or edits the
 * existing one.
 */
using Application.Events;
using ArcGIS.Core.Data;
using ArcGIS.Core.Events;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using DevExpress.XtraEditors;
using Editor;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Cost;
using CyneTra.Core.Data;
using CyneTra.Core.Info;
using CyneTra.Core.PipeRenewal;
using CyneTra.Core.ProxyServices;
using CyneTra.Core.Resource;
using CyneTra.Core.Risk;
using CyneTra.Core.Utility;
using CyneTra.Core.Visualization;
using CyneTra.Editor;
using TelraTec.Model;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;
using Prism.Events;
using RBush;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UIArmor;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : Prism.Modularity.IModule
    {
        #region Create Renewal Option And Plan        

        /// <summary>
        /// Returns a new list of RiskResult rows, one per COF/LOF pair with matching AssetId, or
        /// null when ML data can't be read or any step throws. pLOFResult is read only when
        /// bUseGISData is true; otherwise LOF comes from the ML predictions. The two weightings
        /// scale COF and LOF in both the sum and the product forms of the score. bSilentRun only
        /// changes how the ML read failure is reported.
        /// </summary>
        public static List<RiskResult> CalculateRisk(bool bUseGISData, List<RiskResult> pLOFResult, List<RiskResult> pCOFResult, RiskInfo pRiskInfo, float rTotalLOFWeighting = 1, float rTotalCOFWeighting = 1, bool bSilentRun = false)
        {
            try
            {
                // Set before any work so the join and classification show a busy cursor; the
                // finally block restores it even after the early return below.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // Stays null on the GIS path; only the ML branch of the join reads it, and that
                // branch runs only when bUseGISData is false, so it is never dereferenced while
                // null.
                List<ModelResult> oMLModelData = null;
                if (!bUseGISData)
                {
                    // On this path the prediction list supplies the per-AssetId Score used as LOF,
                    // replacing the GIS LOF totals entirely.
                    oMLModelData = AssetService.GetInstance().GetMLPredictionData(true);
                    if (oMLModelData == null)
                    {
                        string rMsg = pRiskInfo.Name + ": Could not read machine learning results.";
                        // A silent run reports through ServiceModule as a warning instead of a
                        // modal MessageBox, which would otherwise wait for a click.
                        if (bSilentRun)
                            ServiceModule.ShowMsg(rMsg, MessageCategory.Warning);
                        else
                            System.Windows.Forms.MessageBox.Show(rMsg);
                        // Null here is the same value the catch block returns, so callers cannot
                        // tell a missing ML result from a failed computation by the return value
                        // alone.
                        return null;
                    }
                }

                // The first index is the LOF band, 0 for the VeryLowLOF field up to 4 for
                // VeryHighLOF. The second index is the COF band taken from the COFLevel string.
                // Cells that no row fills keep default(RiskLevel), the enum's zero value.
                RiskLevel[,] riskMatrix = new RiskLevel[5, 5];
                // Rows are matched on the exact COFLevel text, and the comparison is
                // case-sensitive. Any other text is skipped, and a later row with the same text
                // overwrites an earlier row's column.
                foreach (RiskMatrix pMatrixData in pRiskInfo.RiskMatrices)
                {
                    // Example: a row with COFLevel "Very Low COF" and HighLOF = High sets
                    // riskMatrix[3, 0] to High. That is the cell later read for an asset in LOF
                    // band 3 and COF band 0.
                    if (pMatrixData.COFLevel == "Very Low COF")
                    {
                        riskMatrix[0, 0] = pMatrixData.VeryLowLOF;
                        riskMatrix[1, 0] = pMatrixData.LowLOF;
                        riskMatrix[2, 0] = pMatrixData.MediumLOF;
                        riskMatrix[3, 0] = pMatrixData.HighLOF;
                        riskMatrix[4, 0] = pMatrixData.VeryHighLOF;
                    }
                    else if (pMatrixData.COFLevel == "Low COF")
                    {
                        riskMatrix[0, 1] = pMatrixData.VeryLowLOF;
                        riskMatrix[1, 1] = pMatrixData.LowLOF;
                        riskMatrix[2, 1] = pMatrixData.MediumLOF;
                        riskMatrix[3, 1] = pMatrixData.HighLOF;
                        riskMatrix[4, 1] = pMatrixData.VeryHighLOF;
                    }
                    else if (pMatrixData.COFLevel == "Medium COF")
                    {
                        riskMatrix[0, 2] = pMatrixData.VeryLowLOF;
                        riskMatrix[1, 2] = pMatrixData.LowLOF;
                        riskMatrix[2, 2] = pMatrixData.MediumLOF;
                        riskMatrix[3, 2] = pMatrixData.HighLOF;
                        riskMatrix[4, 2] = pMatrixData.VeryHighLOF;
                    }
                    else if (pMatrixData.COFLevel == "High COF")
                    {
                        riskMatrix[0, 3] = pMatrixData.VeryLowLOF;
                        riskMatrix[1, 3] = pMatrixData.LowLOF;
                        riskMatrix[2, 3] = pMatrixData.MediumLOF;
                        riskMatrix[3, 3] = pMatrixData.HighLOF;
                        riskMatrix[4, 3] = pMatrixData.VeryHighLOF;
                    }
                    else if (pMatrixData.COFLevel == "Very High COF")
                    {
                        riskMatrix[0, 4] = pMatrixData.VeryLowLOF;
                        riskMatrix[1, 4] = pMatrixData.LowLOF;
                        riskMatrix[2, 4] = pMatrixData.MediumLOF;
                        riskMatrix[3, 4] = pMatrixData.HighLOF;
                        riskMatrix[4, 4] = pMatrixData.VeryHighLOF;
                    }
                }


                #region Computation

                // Filled by whichever join branch runs. The classification below mutates these
                // same RiskResult objects in place before the list is returned.
                List<RiskResult> pRiskData = null;
                // rMaxRisk divides every RiskScore to give NormalizedRisk. rMAXLOF and rMAXCOF
                // rescale LOF and COF for the divider-based matrix path.
                float rMaxRisk = 0, rMAXLOF = 0, rMAXCOF = 0;
                // The branch fixes both the LOF source and which LOF fields are filled. Later code
                // reads TotalLOF only when bUseGISData is true, matching this split.
                if (bUseGISData)
                {
                    // Max over an empty pLOFResult throws InvalidOperationException, and a null
                    // pLOFResult also throws. In both cases the catch turns the failure into a
                    // null result.
                    float rMaxToatalLOF = pLOFResult.Max(p => p.TotalLOF);
                    // A zero maximum would divide by zero, so the divisor becomes 1 and LOF keeps
                    // the raw TotalLOF.
                    if (rMaxToatalLOF == 0) rMaxToatalLOF = 1;
                    // Inner join: an asset present in only one list is dropped, and an AssetId
                    // repeated in both lists yields one row per pairing. The query is deferred, so
                    // each Max call and the ToList below run it again.
                    var riskResult = from COF in pCOFResult
                                     join LOF in pLOFResult
                                     on COF.AssetId equals LOF.AssetId
                                     select new RiskResult()
                                     {
                                         // LOF is divided by the largest TotalLOF, but RiskScore
                                         // is built from the raw TotalLOF and COF. Example with
                                         // weightings 0.6 (COF) and 0.4 (LOF), COF = 3 and
                                         // TotalLOF = 4: the weighted form gives 0.6·3 + 0.4·4 =
                                         // 3.4, and the product form gives 0.6·3·0.4·4 = 2.88. The
                                         // COF1–COF60 and LOF1–LOF40 fields are copied across
                                         // unchanged.
                                         AssetId = COF.AssetId,
                                         Length = COF.Length,
                                         LOF = LOF.TotalLOF / rMaxToatalLOF,
                                         TotalLOF = LOF.TotalLOF,
                                         COF = COF.COF,
                                         RiskScore = pRiskInfo.ApplyRiskWeighting ? rTotalCOFWeighting * COF.COF + rTotalLOFWeighting * LOF.TotalLOF : rTotalCOFWeighting * COF.COF * rTotalLOFWeighting * LOF.TotalLOF,

                                         COF1 = COF.COF1,
                                         COF2 = COF.COF2,
                                         COF3 = COF.COF3,
                                         COF4 = COF.COF4,
                                         COF5 = COF.COF5,
                                         COF6 = COF.COF6,
                                         COF7 = COF.COF7,
                                         COF8 = COF.COF8,
                                         COF9 = COF.COF9,
                                         COF10 = COF.COF10,
                                         COF11 = COF.COF11,
                                         COF12 = COF.COF12,
                                         COF13 = COF.COF13,
                                         COF14 = COF.COF14,
                                         COF15 = COF.COF15,
                                         COF16 = COF.COF16,
                                         COF17 = COF.COF17,
                                         COF18 = COF.COF18,
                                         COF19 = COF.COF19,
                                         COF20 = COF.COF20,
                                         COF21 = COF.COF21,
                                         COF22 = COF.COF22,
                                         COF23 = COF.COF23,
                                         COF24 = COF.COF24,
                                         COF25 = COF.COF25,
                                         COF26 = COF.COF26,
                                         COF27 = COF.COF27,
                                         COF28 = COF.COF28,
                                         COF29 = COF.COF29,
                                         COF30 = COF.COF30,
                                         COF31 = COF.COF31,
                                         COF32 = COF.COF32,
                                         COF33 = COF.COF33,
                                         COF34 = COF.COF34,
                                         COF35 = COF.COF35,
                                         COF36 = COF.COF36,
                                         COF37 = COF.COF37,
                                         COF38 = COF.COF38,
                                         COF39 = COF.COF39,
                                         COF40 = COF.COF40,
                                         COF41 = COF.COF41,
                                         COF42 = COF.COF42,
                                         COF43 = COF.COF43,
                                         COF44 = COF.COF44,
                                         COF45 = COF.COF45,
                                         COF46 = COF.COF46,
                                         COF47 = COF.COF47,
                                         COF48 = COF.COF48,
                                         COF49 = COF.COF49,
                                         COF50 = COF.COF50,
                                         COF51 = COF.COF51,
                                         COF52 = COF.COF52,
                                         COF53 = COF.COF53,
                                         COF54 = COF.COF54,
                                         COF55 = COF.COF55,
                                         COF56 = COF.COF56,
                                         COF57 = COF.COF57,
                                         COF58 = COF.COF58,
                                         COF59 = COF.COF59,
                                         COF60 = COF.COF60,
                                         LOF1 = LOF.LOF1,
                                         LOF2 = LOF.LOF2,
                                         LOF3 = LOF.LOF3,
                                         LOF4 = LOF.LOF4,
                                         LOF5 = LOF.LOF5,
                                         LOF6 = LOF.LOF6,
                                         LOF7 = LOF.LOF7,
                                         LOF8 = LOF.LOF8,
                                         LOF9 = LOF.LOF9,
                                         LOF10 = LOF.LOF10,
                                         LOF11 = LOF.LOF11,
                                         LOF12 = LOF.LOF12,
                                         LOF13 = LOF.LOF13,
                                         LOF14 = LOF.LOF14,
                                         LOF15 = LOF.LOF15,
                                         LOF16 = LOF.LOF16,
                                         LOF17 = LOF.LOF17,
                                         LOF18 = LOF.LOF18,
                                         LOF19 = LOF.LOF19,
                                         LOF20 = LOF.LOF20,
                                         LOF21 = LOF.LOF21,
                                         LOF22 = LOF.LOF22,
                                         LOF23 = LOF.LOF23,
                                         LOF24 = LOF.LOF24,
                                         LOF25 = LOF.LOF25,
                                         LOF26 = LOF.LOF26,
                                         LOF27 = LOF.LOF27,
                                         LOF28 = LOF.LOF28,
                                         LOF29 = LOF.LOF29,
                                         LOF30 = LOF.LOF30,
                                         LOF31 = LOF.LOF31,
                                         LOF32 = LOF.LOF32,
                                         LOF33 = LOF.LOF33,
                                         LOF34 = LOF.LOF34,
                                         LOF35 = LOF.LOF35,
                                         LOF36 = LOF.LOF36,
                                         LOF37 = LOF.LOF37,
                                         LOF38 = LOF.LOF38,
                                         LOF39 = LOF.LOF39,
                                         LOF40 = LOF.LOF40
                                     };
                    // Each Max re-enumerates the deferred join. An empty join, with no shared
                    // AssetId, throws here and the method returns null.
                    rMaxRisk = riskResult.Max(p => p.RiskScore);
                    rMAXLOF = riskResult.Max(p => p.LOF);
                    rMAXCOF = riskResult.Max(p => p.COF);
                    // Materialising after the three maxima means the join runs four times. The
                    // RiskResult objects kept are those from this last run; the earlier ones are
                    // discarded.
                    pRiskData = riskResult.ToList();
                }
                else
                {
                    // Same join against the ML predictions, with three differences. LOF is the raw
                    // Score with no scaling, TotalLOF is left unset, and only the COF1–COF60
                    // detail fields are copied.
                    var riskResult = from COF in pCOFResult
                                     join LOF in oMLModelData
                                     on COF.AssetId equals LOF.AssetId
                                     select new RiskResult()
                                     {
                                         // Example with both weightings 1, COF = 2 and Score =
                                         // 0.5: the weighted form gives 2.5 and the product form
                                         // gives 1.0.
                                         AssetId = COF.AssetId,
                                         Length = COF.Length,
                                         LOF = LOF.Score,
                                         COF = COF.COF,
                                         RiskScore = pRiskInfo.ApplyRiskWeighting ? rTotalCOFWeighting * COF.COF + rTotalLOFWeighting * LOF.Score : rTotalCOFWeighting * COF.COF * rTotalLOFWeighting * LOF.Score,

                                         COF1 = COF.COF1,
                                         COF2 = COF.COF2,
                                         COF3 = COF.COF3,
                                         COF4 = COF.COF4,
                                         COF5 = COF.COF5,
                                         COF6 = COF.COF6,
                                         COF7 = COF.COF7,
                                         COF8 = COF.COF8,
                                         COF9 = COF.COF9,
                                         COF10 = COF.COF10,
                                         COF11 = COF.COF11,
                                         COF12 = COF.COF12,
                                         COF13 = COF.COF13,
                                         COF14 = COF.COF14,
                                         COF15 = COF.COF15,
                                         COF16 = COF.COF16,
                                         COF17 = COF.COF17,
                                         COF18 = COF.COF18,
                                         COF19 = COF.COF19,
                                         COF20 = COF.COF20,
                                         COF21 = COF.COF21,
                                         COF22 = COF.COF22,
                                         COF23 = COF.COF23,
                                         COF24 = COF.COF24,
                                         COF25 = COF.COF25,
                                         COF26 = COF.COF26,
                                         COF27 = COF.COF27,
                                         COF28 = COF.COF28,
                                         COF29 = COF.COF29,
                                         COF30 = COF.COF30,
                                         COF31 = COF.COF31,
                                         COF32 = COF.COF32,
                                         COF33 = COF.COF33,
                                         COF34 = COF.COF34,
                                         COF35 = COF.COF35,
                                         COF36 = COF.COF36,
                                         COF37 = COF.COF37,
                                         COF38 = COF.COF38,
                                         COF39 = COF.COF39,
                                         COF40 = COF.COF40,
                                         COF41 = COF.COF41,
                                         COF42 = COF.COF42,
                                         COF43 = COF.COF43,
                                         COF44 = COF.COF44,
                                         COF45 = COF.COF45,
                                         COF46 = COF.COF46,
                                         COF47 = COF.COF47,
                                         COF48 = COF.COF48,
                                         COF49 = COF.COF49,
                                         COF50 = COF.COF50,
                                         COF51 = COF.COF51,
                                         COF52 = COF.COF52,
                                         COF53 = COF.COF53,
                                         COF54 = COF.COF54,
                                         COF55 = COF.COF55,
                                         COF56 = COF.COF56,
                                         COF57 = COF.COF57,
                                         COF58 = COF.COF58,
                                         COF59 = COF.COF59,
                                         COF60 = COF.COF60
                                     };
                    // As in the GIS branch, each Max re-runs the join, and an empty result throws
                    // into the catch.
                    rMaxRisk = riskResult.Max(p => p.RiskScore);
                    rMAXLOF = riskResult.Max(p => p.LOF);
                    rMAXCOF = riskResult.Max(p => p.COF);
                    pRiskData = riskResult.ToList();
                }


                // Method 2 classifies by rank or by absolute score. Method 0 uses the normalised
                // score in fifths. Every other value falls through to the LOF/COF matrix.
                if (pRiskInfo.RiskCaculationMethod == 2)
                {
                    // The count is taken before sorting; the sorted list holds the same objects,
                    // so the count still applies.
                    int mTotalCount = pRiskData.Count;
                    // Highest risk comes first, with ties broken by higher COF. The sort is
                    // stable, so rows equal on both keys keep their join order. The percentage
                    // rule below reads each row's position in this order.
                    pRiskData = pRiskData.OrderByDescending(p => p.RiskScore).ThenByDescending(p => p.COF).ToList();
                    // Positions run from 0 to mTotalCount − 1 over the sorted list, so position 0
                    // is the highest score.
                    for (int mCount = 0; mCount < mTotalCount; mCount++)
                    {
                        // NormalizedRisk is a percentage of the largest score; for example, 30
                        // against a maximum of 120 gives 25. When the maximum is 0 or negative it
                        // is not assigned.
                        if (rMaxRisk > 0)
                            pRiskData[mCount].NormalizedRisk = 100 * pRiskData[mCount].RiskScore / rMaxRisk;
                        // Absolute mode compares each RiskScore against four thresholds in turn,
                        // and the first one reached wins, so a score equal to RiskBreaker1 is
                        // VeryHigh. Each level covers its own band only when RiskBreaker1 ≥
                        // RiskBreaker2 ≥ RiskBreaker3 ≥ RiskBreaker4.
                        if (pRiskInfo.RiskRatingUseAbsoluteValues)
                        {
                            if (pRiskData[mCount].RiskScore >= pRiskInfo.RiskBreaker1)
                                pRiskData[mCount].RiskLevel = RiskLevel.VeryHigh;
                            else if (pRiskData[mCount].RiskScore >= pRiskInfo.RiskBreaker2)
                                pRiskData[mCount].RiskLevel = RiskLevel.High;
                            else if (pRiskData[mCount].RiskScore >= pRiskInfo.RiskBreaker3)
                                pRiskData[mCount].RiskLevel = RiskLevel.Medium;
                            else if (pRiskData[mCount].RiskScore >= pRiskInfo.RiskBreaker4)
                                pRiskData[mCount].RiskLevel = RiskLevel.Low;
                            else
                                pRiskData[mCount].RiskLevel = RiskLevel.VeryLow;
                        }
                        else
                        {
                            // The fraction of assets ranked above this one, from 0 for the top
                            // asset to just under 1 for the last. Example with 10 assets and
                            // RiskCategory1 = 0.1: positions 0 and 1 give 0.0 and 0.1, both ≤ 0.1,
                            // so the top two are VeryHigh.
                            double rPercentage = (double)mCount / mTotalCount;
                            // The categories are cumulative upper bounds on that fraction, tested
                            // with ≤, and take effect in order only if they rise from
                            // RiskCategory1 to RiskCategory4. Anything beyond RiskCategory4 is
                            // VeryLow.
                            if (rPercentage <= pRiskInfo.RiskCategory1)
                                pRiskData[mCount].RiskLevel = RiskLevel.VeryHigh;
                            else if (rPercentage <= pRiskInfo.RiskCategory2)
                                pRiskData[mCount].RiskLevel = RiskLevel.High;
                            else if (rPercentage <= pRiskInfo.RiskCategory3)
                                pRiskData[mCount].RiskLevel = RiskLevel.Medium;
                            else if (rPercentage <= pRiskInfo.RiskCategory4)
                                pRiskData[mCount].RiskLevel = RiskLevel.Low;
                            else
                                pRiskData[mCount].RiskLevel = RiskLevel.VeryLow;
                        }
                    }
                }
                else
                {
                    // The non-rank methods visit rows in join order and write NormalizedRisk,
                    // RiskLevel, LOFLevel and COFLevel onto each RiskResult in place.
                    foreach (RiskResult pResultData in pRiskData)
                    {
                        // Both indices default to 0, but the matrix is read only after they have
                        // been set, so the defaults are never used as a lookup.
                        int mLOFGrp = 0, mCOFGrp = 0;
                        // Nullable so that method 0, and assets skipped for a non-positive
                        // maximum, leave LOFLevel and COFLevel null.
                        COFLevel? pLOFLevel = null, pCOFLevel = null;
                        if (rMaxRisk > 0)
                            pResultData.NormalizedRisk = 100 * pResultData.RiskScore / rMaxRisk;
                        // Method 0 ignores the matrix and bases the level on NormalizedRisk alone.
                        // With no positive maximum, RiskLevel is not assigned on this path.
                        if (pRiskInfo.RiskCaculationMethod == 0)
                        {
                            if (rMaxRisk > 0)
                            {
                                // The 0–100 scale is split into fifths. NormalizedRisk 45 gives
                                // Ceiling(2.25) − 1 = 2, exactly 40 gives 2 − 1 = 1, and 100 gives
                                // 4. The integer is cast directly to RiskLevel.
                                int nLevel = (int)Math.Ceiling(pResultData.NormalizedRisk / 20) - 1;
                                // A score of 0 or below gives −1, which is clamped to 0. The upper
                                // clamp keeps the index at most 4.
                                if (nLevel < 0) nLevel = 0;
                                if (nLevel > 4) nLevel = 4;
                                pResultData.RiskLevel = (CyneTra.Core.Common.RiskLevel)nLevel;
                            }
                        }
                        else
                        {
                            // When DividedByValue is false, LOF and COF are compared as fractions
                            // of their largest values against the Divider settings. When it is
                            // true, raw values are compared against the Breaker settings.
                            if (!pRiskInfo.DividedByValue)
                            {
                                float rNorAssetLOF = 0, rNorAssetCOF = 0;
                                // Both maxima must be positive before dividing. Otherwise this
                                // asset gets no RiskLevel, and its LOF and COF levels stay null.
                                if (rMAXLOF > 0 && rMAXCOF > 0)
                                {
                                    // On the GIS path LOF is already TotalLOF over its maximum, so
                                    // this rescales it against the largest LOF in the joined set.
                                    // On the ML path it turns the raw Score into a fraction of the
                                    // top Score. Example: LOF 0.3 with rMAXLOF 0.6 gives 0.5.
                                    rNorAssetLOF = pResultData.LOF / rMAXLOF;
                                    rNorAssetCOF = pResultData.COF / rMAXCOF;
                                    // RiskMatrixType 0 uses three bands per axis (Low, Medium,
                                    // High), 1 uses four (adding VeryHigh), and any other value
                                    // uses five (adding VeryLow). The dividers are upper bounds
                                    // tested with ≤, so a value equal to a divider takes the lower
                                    // band.
                                    if (pRiskInfo.RiskMatrixType == 0)
                                    {
                                        // Example with LOFLowDivider 0.33 and LOFHighDivider 0.66:
                                        // a fraction of 0.5 fails the first test and passes the
                                        // second, so LOF is Medium.
                                        if (rNorAssetLOF <= pRiskInfo.LOFLowDivider)
                                        {
                                            // The integer value of the COFLevel member is used
                                            // directly as the matrix index, on both axes. So the
                                            // enum's numbers must line up with the 0–4 positions
                                            // filled from the RiskMatrices rows.
                                            mLOFGrp = (int)COFLevel.Low;
                                            pLOFLevel = COFLevel.Low;
                                        }
                                        else if (rNorAssetLOF <= pRiskInfo.LOFHighDivider)
                                        {
                                            mLOFGrp = (int)COFLevel.Medium;
                                            pLOFLevel = COFLevel.Medium;
                                        }
                                        else
                                        {
                                            mLOFGrp = (int)COFLevel.High;
                                            pLOFLevel = COFLevel.High;
                                        }
                                        // COF is banded the same way against its own dividers,
                                        // independently of the LOF result.
                                        if (rNorAssetCOF <= pRiskInfo.COFLowDivider)
                                        {
                                            mCOFGrp = (int)COFLevel.Low;
                                            pCOFLevel = COFLevel.Low;
                                        }
                                        else if (rNorAssetCOF <= pRiskInfo.COFHighDivider)
                                        {
                                            mCOFGrp = (int)COFLevel.Medium;
                                            pCOFLevel = COFLevel.Medium;
                                        }
                                        else
                                        {
                                            mCOFGrp = (int)COFLevel.High;
                                            pCOFLevel = COFLevel.High;
                                        }
                                    }
                                    else if (pRiskInfo.RiskMatrixType == 1)
                                    {
                                        // An extra divider beyond LOFHighDivider splits High from
                                        // VeryHigh. This matrix type has no VeryLow band.
                                        if (rNorAssetLOF <= pRiskInfo.LOFLowDivider)
                                        {
                                            mLOFGrp = (int)COFLevel.Low;
                                            pLOFLevel = COFLevel.Low;
                                        }
                                        else if (rNorAssetLOF <= pRiskInfo.LOFHighDivider)
                                        {
                                            mLOFGrp = (int)COFLevel.Medium;
                                            pLOFLevel = COFLevel.Medium;
                                        }
                                        else if (rNorAssetLOF <= pRiskInfo.LOFVeryHighDivider)
                                        {
                                            mLOFGrp = (int)COFLevel.High;
                                            pLOFLevel = COFLevel.High;
                                        }
                                        else
                                        {
                                            mLOFGrp = (int)COFLevel.VeryHigh;
                                            pLOFLevel = COFLevel.VeryHigh;
                                        }
                                        // COF takes the same four bands against COFLowDivider,
                                        // COFHighDivider and COFVeryHighDivider.
                                        if (rNorAssetCOF <= pRiskInfo.COFLowDivider)
                                        {
                                            mCOFGrp = (int)COFLevel.Low;
                                            pCOFLevel = COFLevel.Low;
                                        }
                                        else if (rNorAssetCOF <= pRiskInfo.COFHighDivider)
                                        {
                                            mCOFGrp = (int)COFLevel.Medium;
                                            pCOFLevel = COFLevel.Medium;
                                        }
                                        else if (rNorAssetCOF <= pRiskInfo.COFVeryHighDivider)
                                        {
                                            mCOFGrp = (int)COFLevel.High;
                                            pCOFLevel = COFLevel.High;
                                        }
                                        else
                                        {
                                            mCOFGrp = (int)COFLevel.VeryHigh;
                                            pCOFLevel = COFLevel.VeryHigh;
                                        }
                                    }
                                    else
                                    {
                                        // Five-band form: LOFVeryLowDivider is tested first, so
                                        // the thresholds reach every matrix position from VeryLow
                                        // to VeryHigh.
                                        if (rNorAssetLOF <= pRiskInfo.LOFVeryLowDivider)
                                        {
                                            mLOFGrp = (int)COFLevel.VeryLow;
                                            pLOFLevel = COFLevel.VeryLow;
                                        }
                                        else if (rNorAssetLOF <= pRiskInfo.LOFLowDivider)
                                        {
                                            mLOFGrp = (int)COFLevel.Low;
                                            pLOFLevel = COFLevel.Low;
                                        }
                                        else if (rNorAssetLOF <= pRiskInfo.LOFHighDivider)
                                        {
                                            mLOFGrp = (int)COFLevel.Medium;
                                            pLOFLevel = COFLevel.Medium;
                                        }
                                        else if (rNorAssetLOF <= pRiskInfo.LOFVeryHighDivider)
                                        {
                                            mLOFGrp = (int)COFLevel.High;
                                            pLOFLevel = COFLevel.High;
                                        }
                                        else
                                        {
                                            mLOFGrp = (int)COFLevel.VeryHigh;
                                            pLOFLevel = COFLevel.VeryHigh;
                                        }
                                        if (rNorAssetCOF <= pRiskInfo.COFVeryLowDivider)
                                        {
                                            mCOFGrp = (int)COFLevel.VeryLow;
                                            pCOFLevel = COFLevel.VeryLow;
                                        }
                                        else if (rNorAssetCOF <= pRiskInfo.COFLowDivider)
                                        {
                                            mCOFGrp = (int)COFLevel.Low;
                                            pCOFLevel = COFLevel.Low;
                                        }
                                        else if (rNorAssetCOF <= pRiskInfo.COFHighDivider)
                                        {
                                            mCOFGrp = (int)COFLevel.Medium;
                                            pCOFLevel = COFLevel.Medium;
                                        }
                                        else if (rNorAssetCOF <= pRiskInfo.COFVeryHighDivider)
                                        {
                                            mCOFGrp = (int)COFLevel.High;
                                            pCOFLevel = COFLevel.High;
                                        }
                                        else
                                        {
                                            mCOFGrp = (int)COFLevel.VeryHigh;
                                            pCOFLevel = COFLevel.VeryHigh;
                                        }
                                    }
                                    // The matrix cell chosen by the two bands becomes the risk
                                    // level. A cell that no RiskMatrices row filled yields
                                    // default(RiskLevel).
                                    pResultData.RiskLevel = riskMatrix[mLOFGrp, mCOFGrp];
                                }
                            }
                            else
                            {
                                // This path compares against the raw TotalLOF, not the normalised
                                // LOF, and the Breaker thresholds are in the same units. The ML join
                                // sets no TotalLOF, so its raw score in LOF is used there.
                                float rNorAssetLOF = bUseGISData ? pResultData.TotalLOF : pResultData.LOF;
                                // COF is also used raw, so the COF breakers are in the COF score's
                                // own units. Unlike the divider path, no maximum has to be
                                // positive here, so every asset gets a RiskLevel.
                                float rNorAssetCOF = pResultData.COF;
                                // The matrix type selects three, four or five bands exactly as in
                                // the divider path, with Breaker thresholds in place of Divider
                                // fractions and the same ≤ boundary rule.
                                if (pRiskInfo.RiskMatrixType == 0)
                                {
                                    // Example with LOFLowBreaker 10, LOFHighBreaker 20 and a LOF
                                    // value of 20: 20 > 10 but 20 ≤ 20, so LOF is Medium.
                                    if (rNorAssetLOF <= pRiskInfo.LOFLowBreaker)
                                    {
                                        mLOFGrp = (int)COFLevel.Low;
                                        pLOFLevel = COFLevel.Low;
                                    }
                                    else if (rNorAssetLOF <= pRiskInfo.LOFHighBreaker)
                                    {
                                        mLOFGrp = (int)COFLevel.Medium;
                                        pLOFLevel = COFLevel.Medium;
                                    }
                                    else
                                    {
                                        mLOFGrp = (int)COFLevel.High;
                                        pLOFLevel = COFLevel.High;
                                    }
                                    if (rNorAssetCOF <= pRiskInfo.COFLowBreaker)
                                    {
                                        mCOFGrp = (int)COFLevel.Low;
                                        pCOFLevel = COFLevel.Low;
                                    }
                                    else if (rNorAssetCOF <= pRiskInfo.COFHighBreaker)
                                    {
                                        mCOFGrp = (int)COFLevel.Medium;
                                        pCOFLevel = COFLevel.Medium;
                                    }
                                    else
                                    {
                                        mCOFGrp = (int)COFLevel.High;
                                        pCOFLevel = COFLevel.High;
                                    }
                                }
                                else if (pRiskInfo.RiskMatrixType == 1)
                                {
                                    // Four-band form: LOFVeryHighBreaker splits High from
                                    // VeryHigh.
                                    if (rNorAssetLOF <= pRiskInfo.LOFLowBreaker)
                                    {
                                        mLOFGrp = (int)COFLevel.Low;
                                        pLOFLevel = COFLevel.Low;
                                    }
                                    else if (rNorAssetLOF <= pRiskInfo.LOFHighBreaker)
                                    {
                                        mLOFGrp = (int)COFLevel.Medium;
                                        pLOFLevel = COFLevel.Medium;
                                    }
                                    else if (rNorAssetLOF <= pRiskInfo.LOFVeryHighBreaker)
                                    {
                                        mLOFGrp = (int)COFLevel.High;
                                        pLOFLevel = COFLevel.High;
                                    }
                                    else
                                    {
                                        mLOFGrp = (int)COFLevel.VeryHigh;
                                        pLOFLevel = COFLevel.VeryHigh;
                                    }
                                    if (rNorAssetCOF <= pRiskInfo.COFLowBreaker)
                                    {
                                        mCOFGrp = (int)COFLevel.Low;
                                        pCOFLevel = COFLevel.Low;
                                    }
                                    else if (rNorAssetCOF <= pRiskInfo.COFHighBreaker)
                                    {
                                        mCOFGrp = (int)COFLevel.Medium;
                                        pCOFLevel = COFLevel.Medium;
                                    }
                                    else if (rNorAssetCOF <= pRiskInfo.COFVeryHighBreaker)
                                    {
                                        mCOFGrp = (int)COFLevel.High;
                                        pCOFLevel = COFLevel.High;
                                    }
                                    else
                                    {
                                        mCOFGrp = (int)COFLevel.VeryHigh;
                                        pCOFLevel = COFLevel.VeryHigh;
                                    }
                                }
                                else
                                {
                                    // Five-band form tests LOFVeryLowBreaker first, so all five
                                    // matrix positions can be reached.
                                    if (rNorAssetLOF <= pRiskInfo.LOFVeryLowBreaker)
                                    {
                                        mLOFGrp = (int)COFLevel.VeryLow;
                                        pLOFLevel = COFLevel.VeryLow;
                                    }
                                    else if (rNorAssetLOF <= pRiskInfo.LOFLowBreaker)
                                    {
                                        mLOFGrp = (int)COFLevel.Low;
                                        pLOFLevel = COFLevel.Low;
                                    }
                                    else if (rNorAssetLOF <= pRiskInfo.LOFHighBreaker)
                                    {
                                        mLOFGrp = (int)COFLevel.Medium;
                                        pLOFLevel = COFLevel.Medium;
                                    }
                                    else if (rNorAssetLOF <= pRiskInfo.LOFVeryHighBreaker)
                                    {
                                        mLOFGrp = (int)COFLevel.High;
                                        pLOFLevel = COFLevel.High;
                                    }
                                    else
                                    {
                                        mLOFGrp = (int)COFLevel.VeryHigh;
                                        pLOFLevel = COFLevel.VeryHigh;
                                    }
                                    if (rNorAssetCOF <= pRiskInfo.COFVeryLowBreaker)
                                    {
                                        mCOFGrp = (int)COFLevel.VeryLow;
                                        pCOFLevel = COFLevel.VeryLow;
                                    }
                                    else if (rNorAssetCOF <= pRiskInfo.COFLowBreaker)
                                    {
                                        mCOFGrp = (int)COFLevel.Low;
                                        pCOFLevel = COFLevel.Low;
                                    }
                                    else if (rNorAssetCOF <= pRiskInfo.COFHighBreaker)
                                    {
                                        mCOFGrp = (int)COFLevel.Medium;
                                        pCOFLevel = COFLevel.Medium;
                                    }
                                    else if (rNorAssetCOF <= pRiskInfo.COFVeryHighBreaker)
                                    {
                                        mCOFGrp = (int)COFLevel.High;
                                        pCOFLevel = COFLevel.High;
                                    }
                                    else
                                    {
                                        mCOFGrp = (int)COFLevel.VeryHigh;
                                        pCOFLevel = COFLevel.VeryHigh;
                                    }
                                }
                                // Same lookup as the divider path; the indices come from the
                                // integer values of COFLevel.
                                pResultData.RiskLevel = riskMatrix[mLOFGrp, mCOFGrp];
                            }
                        }
                        // Written on every non-rank path, so method 0 and skipped assets end with
                        // both levels null. The rank method (2) never touches these properties.
                        pResultData.LOFLevel = pLOFLevel;
                        pResultData.COFLevel = pCOFLevel;
                    }
                }
                // These are the same objects that were classified. In method 2 the list is in
                // descending risk order; otherwise it is in join order.
                return pRiskData;

                #endregion
            }
            catch (Exception)
            {
                // Every failure returns null with no message, including an empty join, a null
                // input list or null RiskMatrices. Only the ML read failure above is reported.
                return null;
            }
            finally
            {
                // Runs on success, after the early ML return and after the catch alike, once the
                // return value is computed.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        #endregion

        #region R&R decision

        /// <summary>
        /// Opens the rehabilitation decision tree for the active asset type, creating its analysis
        /// when no name is found.
        /// </summary>
        public static void LaunchRehabDecisionTree()
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // For water networks, only the pipe asset type passes; the active type is compared
            // with GetPipeAssetType().
            if (assetRegInfo.IsWater())
            {
                // Both sides are asset-type integers from AssetRegInfo. Any other type shows a
                // warning and returns before any analysis is looked up.
                if (assetRegInfo.GetActiveAssetType() != assetRegInfo.GetPipeAssetType())
                {
                    ServiceModule.ShowMsg("R&R diagram is available for pipe assets only.", MessageCategory.Warning);
                    return;
                }
            }
            else
            {
                // Otherwise the active type must equal the Manhole value of either the Water or
                // the Stormwater asset type enum. Any other type shows a warning and stops.
                if (assetRegInfo.GetActiveAssetType() != (Int32)Water.AssetType.EnumAssetType.Manhole &&
                    assetRegInfo.GetActiveAssetType() != (Int32)Stormwater.AssetType.EnumAssetType.Manhole)
                {
                    ServiceModule.ShowMsg("R&R diagram is available for pipe and manhole assets only.", MessageCategory.Warning);
                    return;
                }
            }
            // Looks up the name of the RehabDecisionTree analysis recorded for the active asset
            // type.
            string rAssetName = AssetService.GetInstance().GetActiveAssetAnalysisName(assetRegInfo.GetActiveAssetType(),
                        AssetNameType.RehabDecisionTree);
            // A null or empty name leads to a new analysis being created through DocWinData;
            // otherwise EditRehabInfo receives the existing name.
            if (string.IsNullOrEmpty(rAssetName))
                DocWinData.Instance.CreateNewAssetAnalysis(AssetNameType.RehabDecisionTree);
            else
                EditRehabInfo(rAssetName);
        }

        #endregion
    }
}
