/*
 * Joins a list of COF results with LOF values and gives each matched asset a risk score and a
 * RiskLevel. The LOF values come either from machine learning predictions read through
 * AssetService or from a second list when bUseGISData is set. The score is a weighted sum or
 * product of COF and LOF. RiskInfo.RiskCaculationMethod picks how the level is found: rank or
 * absolute thresholds on the sorted scores, an index of the normalized score, or a lookup in a 5x5
 * matrix built from RiskInfo.RiskMatrices. The wait cursor is reset on every exit, and missing
 * prediction data or any exception yields null. LaunchRehabDecisionTree checks the active asset
 * type, then either creates a rehabilitation analysis or opens the existing one by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using DevExpress.XtraSplashScreen;
using System.Text.Json;
using TelraTec.Model;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Application;
using System.Windows.Forms;
using System.Xml.Linq;
using ArcGIS.Desktop.Internal.Editing.PositionTools;
using MaxRev.Gdal.Core;
using DevExpress.XtraGrid.Views.Grid;
using System.Data.OleDb;
using CsvHelper;
using CsvHelper.Configuration;
using static DevExpress.XtraEditors.XtraMessageBox;
using CyneTra.Core.Risk;
using DevExpress.Charts.Model;
using Prism.Modularity;

#pragma warning disable CS0168
namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        #region Functions

        /// <summary>
        /// Returns a new list of joined results, or null when prediction data cannot be read or any
        /// step throws. With ApplyRiskWeighting the two weightings scale COF and LOF separately
        /// before adding. Otherwise both multiply into one product, so only their product matters.
        /// bSilentRun only chooses how the missing-data warning is shown.
        /// </summary>
        public static List<RiskResult> CalculateRisk(bool bUseGISData, List<RiskResult> pLOFResult, List<RiskResult> pCOFResult, 
            RiskInfo pRiskInfo, float rTotalLOFWeighting = 1, float rTotalCOFWeighting = 1, bool bSilentRun=false)
        {
            //Assume input is not null
            Cursor.Current = Cursors.WaitCursor;
            // Every failure inside the try ends in the catch and a null return. That includes an
            // empty join, where Max throws InvalidOperationException, so null covers both failed
            // reads and empty or faulty input.
            try
            {
                // Stays null on the GIS path, because only the non-GIS join below reads it.
                List<ModelResult> mlResults = null;
                if (!bUseGISData)
                {
                    // On this path the prediction Score supplies LOF, and pLOFResult is not read
                    // at all.
                    mlResults = AssetService.GetInstance().GetMLPredictionData(true);

                    if (mlResults == null)
                    {
                        var message = pRiskInfo.Name + ": Could not read machine learning results.";
                        // With bSilentRun the warning goes through ServiceModule.ShowMsg.
                        // Otherwise a modal MessageBox blocks until it is dismissed.
                        if (bSilentRun)
                            ServiceModule.ShowMsg(message, MessageCategory.Warning);
                        else
                            MessageBox.Show(message);
                        // Returning from inside the try still runs the finally block, so the
                        // cursor is reset here too.
                        return null;
                    }
                }
                
                //Bucketing the COF results
                pCOFResult = CollapseRiskResults(pCOFResult, result => result.COF);
                //if the source is Access data, no need to do so
                if (bUseGISData)
                {
                    // Runs after COF has been collapsed and is keyed on TotalLOF. Both parameters
                    // are reassigned, so the join below sees the collapsed lists.
                    pLOFResult = CollapseRiskResults(pLOFResult, result => result.TotalLOF);
                }
                //for each pair of LOF and COF, determine risk rating index
                RiskLevel[,] matrix = new RiskLevel[5, 5];
                // Each RiskMatrix fills one column of the 5x5 grid. Its COFLevel text picks the
                // column, and VeryLowLOF to VeryHighLOF fill rows 0 to 4. Text matching none of
                // the five cases is ignored, and a repeated label overwrites the earlier one.
                // Cells never filled keep default(RiskLevel).
                foreach (RiskMatrix rm in pRiskInfo.RiskMatrices) //Y is LOF, X is COF
                {
                    // A string switch compares ordinally, so the stored text must equal one of the
                    // five labels character for character, including case and spaces.
                    switch (rm.COFLevel)
                    {
                        // Columns run from 0 for Very Low COF up to 4 for Very High COF. These
                        // match the xIndex values chosen later.
                        case "Very Low COF":
                            matrix[0, 0] = rm.VeryLowLOF;
                            matrix[1, 0] = rm.LowLOF;
                            matrix[2, 0] = rm.MediumLOF;
                            matrix[3, 0] = rm.HighLOF;
                            matrix[4, 0] = rm.VeryHighLOF;
                            break;
                        case "Low COF":
                            matrix[0, 1] = rm.VeryLowLOF;
                            matrix[1, 1] = rm.LowLOF;
                            matrix[2, 1] = rm.MediumLOF;
                            matrix[3, 1] = rm.HighLOF;
                            matrix[4, 1] = rm.VeryHighLOF;
                            break;
                        case "Medium COF":
                            matrix[0, 2] = rm.VeryLowLOF;
                            matrix[1, 2] = rm.LowLOF;
                            matrix[2, 2] = rm.MediumLOF;
                            matrix[3, 2] = rm.HighLOF;
                            matrix[4, 2] = rm.VeryHighLOF;
                            break;
                        case "High COF":
                            matrix[0, 3] = rm.VeryLowLOF;
                            matrix[1, 3] = rm.LowLOF;
                            matrix[2, 3] = rm.MediumLOF;
                            matrix[3, 3] = rm.HighLOF;
                            matrix[4, 3] = rm.VeryHighLOF;
                            break;
                        case "Very High COF":
                            matrix[0, 4] = rm.VeryLowLOF;
                            matrix[1, 4] = rm.LowLOF;
                            matrix[2, 4] = rm.MediumLOF;
                            matrix[3, 4] = rm.HighLOF;
                            matrix[4, 4] = rm.VeryHighLOF;
                            break;
                    }
                }

                // Filled by whichever join runs. The three maxima below come from the same joined
                // set and drive all later normalization.
                List<RiskResult> results = null;
                // A maximum of zero disables the percentage: NormalizedRisk is then left unset,
                // and the index method assigns no level.
                float rMaxRiskScore = 0;
                float rMaxRiskScoreLOF = 0;
                float rMaxRiskScoreCOF = 0;
                if (!bUseGISData) //data from Access database
                {
                    //to filter out all candidiates with both LOF and COF results
                    IEnumerable<RiskResult> rLRResults = pCOFResult.Join(mlResults,
                        COF => COF.AssetId,
                        LOF => LOF.AssetId,
                        (COF, LOF) => new RiskResult
                        {
                            AssetId = COF.AssetId,
                            Length = COF.Length,
                            LOF = LOF.Score,
                            COF = COF.COF,
                            RiskScore = pRiskInfo.ApplyRiskWeighting ? rTotalCOFWeighting * COF.COF + rTotalLOFWeighting * LOF.Score :
                                    rTotalCOFWeighting * COF.COF * rTotalLOFWeighting * LOF.Score,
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
                        });

                    // The join is lazy, so each Max and the ToList run it again. An empty join
                    // makes Max throw, and the method returns null through the catch.
                    rMaxRiskScore = rLRResults.Max(p => p.RiskScore);
                    rMaxRiskScoreLOF = rLRResults.Max(p => p.LOF);
                    // Here LOF is the raw prediction score, so this maximum is what the normalized
                    // matrix path divides LOF by.
                    rMaxRiskScoreCOF = rLRResults.Max(p => p.COF);
                    // Later steps write RiskLevel, NormalizedRisk and the level fields onto these
                    // newly built objects, never onto the input lists.
                    results = rLRResults.ToList();
                }
                else
                {
                    // TotalLOF is divided by the largest value in the whole LOF list, not only the
                    // matched assets. A zero maximum becomes 1, so LOF then keeps the raw value.
                    // Example: maximum 8 and an asset at 4 give LOF 0.5, while TotalLOF stays 4.
                    // An empty list makes Max throw and the method return null.
                    float rMaxToatalLOF = pLOFResult.Max(p => p.TotalLOF); //is it always non-zero?
                    if (rMaxToatalLOF == 0) rMaxToatalLOF = 1;
                    //to filter out all candidiates with both LOF and COF results
                    IEnumerable<RiskResult> LRResults = pCOFResult.Join(pLOFResult,
                        COF => COF.AssetId.ToUpperInvariant(),
                        LOF => LOF.AssetId.ToUpperInvariant(),
                        (COF, LOF) => new RiskResult
                        {
                            AssetId = COF.AssetId,
                            Length = COF.Length,
                            LOF = LOF.TotalLOF / rMaxToatalLOF,
                            TotalLOF = LOF.TotalLOF,
                            COF = COF.COF,
                            RiskScore = pRiskInfo.ApplyRiskWeighting ? rTotalCOFWeighting * COF.COF + rTotalLOFWeighting * LOF.TotalLOF :
                                    rTotalCOFWeighting * COF.COF * rTotalLOFWeighting * LOF.TotalLOF,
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
                        });

                    // LOF is already a fraction of the list maximum, so rMaxRiskScoreLOF is the
                    // largest such fraction among matched assets. RiskScore still uses the raw
                    // TotalLOF. Example with both weightings 1: COF 3 and TotalLOF 4 give 7 with
                    // ApplyRiskWeighting, and 12 without it.
                    rMaxRiskScore = LRResults.Max(p => p.RiskScore);
                    rMaxRiskScoreLOF = LRResults.Max(p => p.LOF);
                    rMaxRiskScoreCOF = LRResults.Max(p => p.COF);
                    results = LRResults.ToList();
                }

                //Assign risk ratings for each candidate
                if (pRiskInfo.RiskCaculationMethod == 2)
                {
                    // Method 2 ranks candidates instead of reading the matrix. Sorting into a new
                    // list keeps the same count.
                    int iNumCandidates = results.Count;

                    //Sort list first
                    results = results.OrderByDescending(p => p.RiskScore).ThenByDescending(p => p.COF).ToList();

                    // i is the rank after sorting. Equal RiskScore values put the higher COF
                    // first, so COF decides which of two tied assets gets the higher band.
                    for (int i = 0; i < iNumCandidates; i++)
                    {
                        // NormalizedRisk is a percentage of the top score, so the first candidate
                        // gets 100 when that score is positive. Example: a top score of 12 and
                        // this asset at 3 give 25.
                        if (rMaxRiskScore > 0) results[i].NormalizedRisk = 100 * results[i].RiskScore / rMaxRiskScore;

                        if (pRiskInfo.RiskRatingUseAbsoluteValues)
                        {
                            // Raw scores are tested against RiskBreaker1 to RiskBreaker4, which
                            // must descend. A score equal to a breaker takes the higher band
                            // because the test is >=. Example with breakers 10, 8, 5 and 2: 8 is
                            // High, 4.9 is Low and 1 is VeryLow.
                            if (results[i].RiskScore >= pRiskInfo.RiskBreaker1) results[i].RiskLevel = RiskLevel.VeryHigh;
                            else if (results[i].RiskScore >= pRiskInfo.RiskBreaker2) results[i].RiskLevel = RiskLevel.High;
                            else if (results[i].RiskScore >= pRiskInfo.RiskBreaker3) results[i].RiskLevel = RiskLevel.Medium;
                            else if (results[i].RiskScore >= pRiskInfo.RiskBreaker4) results[i].RiskLevel = RiskLevel.Low;
                            else results[i].RiskLevel = RiskLevel.VeryLow;
                        }
                        else
                        {
                            // rRankFraction is the candidate's rank as a fraction, from 0 up to (n-1)/n, so
                            // the top candidate always gets 0. With 10 candidates and
                            // RiskCategory1 = 0.1, ranks 0 and 1 (0.0 and 0.1) are both VeryHigh
                            // because the test is <=. The categories must ascend; one smaller than
                            // an earlier one is never reached.
                            double rRankFraction = (double)i / iNumCandidates;

                            if (rRankFraction <= pRiskInfo.RiskCategory1) results[i].RiskLevel = RiskLevel.VeryHigh;
                            else if (rRankFraction <= pRiskInfo.RiskCategory2) results[i].RiskLevel = RiskLevel.High;
                            else if (rRankFraction <= pRiskInfo.RiskCategory3) results[i].RiskLevel = RiskLevel.Medium;
                            else if (rRankFraction <= pRiskInfo.RiskCategory4) results[i].RiskLevel = RiskLevel.Low;
                            else results[i].RiskLevel = RiskLevel.VeryLow;
                        }
                    }
                }
                else
                {
                    // Methods other than 2 keep join order and set each result on its own, with no
                    // sort or rank involved.
                    foreach (RiskResult pResult in results)
                    {
                        // yIndex is the LOF row and xIndex the COF column of matrix. The index
                        // method reuses xIndex alone as the level value.
                        int xIndex = 0, yIndex = 0; //assuming LOF normalized to [0,1]
                        // Both levels stay null for the index method and when the normalized
                        // matrix path is skipped. They are then written onto the result as null.
                        COFLevel? yLevel = null, xLevel = null;
                        // Set before the method branch, so the index and matrix methods both store
                        // it whenever the top score is positive.
                        if (rMaxRiskScore > 0) pResult.NormalizedRisk = 100 * pResult.RiskScore / rMaxRiskScore;

                        if (pRiskInfo.RiskCaculationMethod == 0) //Index
                        {
                            if (rMaxRiskScore > 0) //Should be always!
                            {
                                // Each 20-point band of NormalizedRisk maps to one index. For
                                // example, 45 gives ceil(2.25) - 1 = 2 and exactly 40 gives 1. At
                                // 0 the result is -1, which the clamp raises to 0, and 100 gives
                                // 4.
                                xIndex = (int)Math.Ceiling(pResult.NormalizedRisk / 20) - 1;
                                if (xIndex < 0) xIndex = 0;
                                if (xIndex > 4) xIndex = 4;

                                // The cast takes the RiskLevel whose underlying value equals the
                                // index.
                                pResult.RiskLevel = (RiskLevel)xIndex;
                            }
                        }
                        else
                        {
                            // Without DividedByValue, LOF and COF are scaled by their maxima among
                            // matched results and compared with the Divider fractions. With it,
                            // raw values are compared with the Breaker thresholds.
                            if (!pRiskInfo.DividedByValue)
                            {
                                float rLOFNormalized, rCOFNormalized;
                                // If either maximum is not positive, nothing below runs for this
                                // result. RiskLevel keeps the value the new RiskResult started
                                // with, and both level fields become null.
                                if (rMaxRiskScoreLOF > 0 && rMaxRiskScoreCOF > 0)
                                {
                                    rLOFNormalized = pResult.LOF / rMaxRiskScoreLOF;
                                    rCOFNormalized = pResult.COF / rMaxRiskScoreCOF;

                                    // Type 0 reads only rows and columns 1 to 3, type 1 reads 1 to
                                    // 4, and any other type reads 0 to 4. Every test is <=, so a
                                    // value on a divider takes the lower band. Example with
                                    // LOFLowDivider 0.3 and LOFHighDivider 0.7: 0.3 gives row 1,
                                    // 0.5 row 2 and 0.71 row 3.
                                    if (pRiskInfo.RiskMatrixType == 0) //3x3
                                    {
                                        if (rLOFNormalized <= pRiskInfo.LOFLowDivider)
                                        {
                                            yIndex = 1;
                                            // The LOF band is stored in the COFLevel enum too, so
                                            // both axes share the same level names.
                                            yLevel = COFLevel.Low;
                                        }
                                        else if (rLOFNormalized <= pRiskInfo.LOFHighDivider)
                                        {
                                            yIndex = 2;
                                            yLevel = COFLevel.Medium;
                                        }
                                        else
                                        {
                                            yIndex = 3;
                                            yLevel = COFLevel.High;
                                        }

                                        // The COF column is picked the same way from its own
                                        // dividers, independently of the LOF row.
                                        if (rCOFNormalized <= pRiskInfo.COFLowDivider)
                                        {
                                            xIndex = 1;
                                            xLevel = COFLevel.Low;
                                        }
                                        else if (rCOFNormalized <= pRiskInfo.COFHighDivider)
                                        {
                                            xIndex = 2;
                                            xLevel = COFLevel.Medium;
                                        }
                                        else
                                        {
                                            xIndex = 3;
                                            xLevel = COFLevel.High;
                                        }
                                    }
                                    else if (pRiskInfo.RiskMatrixType == 1) //4x4
                                    {
                                        // The 4x4 layout adds a top band above LOFVeryHighDivider.
                                        // The lowest band still starts at row 1, so row 0 is never
                                        // read here.
                                        if (rLOFNormalized <= pRiskInfo.LOFLowDivider)
                                        {
                                            yIndex = 1;
                                            yLevel = COFLevel.Low;
                                        }
                                        else if (rLOFNormalized <= pRiskInfo.LOFHighDivider)
                                        {
                                            yIndex = 2;
                                            yLevel = COFLevel.Medium;
                                        }
                                        else if (rLOFNormalized <= pRiskInfo.LOFVeryHighDivider)
                                        {
                                            yIndex = 3;
                                            yLevel = COFLevel.High;
                                        }
                                        else
                                        {
                                            yIndex = 4;
                                            yLevel = COFLevel.VeryHigh;
                                        }

                                        if (rCOFNormalized <= pRiskInfo.COFLowDivider)
                                        {
                                            xIndex = 1;
                                            xLevel = COFLevel.Low;
                                        }
                                        else if (rCOFNormalized <= pRiskInfo.COFHighDivider)
                                        {
                                            xIndex = 2;
                                            xLevel = COFLevel.Medium;
                                        }
                                        else if (rCOFNormalized <= pRiskInfo.COFVeryHighDivider)
                                        {
                                            xIndex = 3;
                                            xLevel = COFLevel.High;
                                        }
                                        else
                                        {
                                            xIndex = 4;
                                            xLevel = COFLevel.VeryHigh;
                                        }
                                    }
                                    else
                                    {
                                        // Only this layout reads the VeryLow dividers, since it
                                        // uses all five bands.
                                        if (rLOFNormalized <= pRiskInfo.LOFVeryLowDivider)
                                        {
                                            yIndex = 0;
                                            yLevel = COFLevel.VeryLow;
                                        }
                                        else if (rLOFNormalized <= pRiskInfo.LOFLowDivider)
                                        {
                                            yIndex = 1;
                                            yLevel = COFLevel.Low;
                                        }
                                        else if (rLOFNormalized <= pRiskInfo.LOFHighDivider)
                                        {
                                            yIndex = 2;
                                            yLevel = COFLevel.Medium;
                                        }
                                        else if (rLOFNormalized <= pRiskInfo.LOFVeryHighDivider)
                                        {
                                            yIndex = 3;
                                            yLevel = COFLevel.High;
                                        }
                                        else
                                        {
                                            yIndex = 4;
                                            yLevel = COFLevel.VeryHigh;
                                        }

                                        if (rCOFNormalized <= pRiskInfo.COFVeryLowDivider)
                                        {
                                            xIndex = 0;
                                            xLevel = COFLevel.VeryLow;
                                        }
                                        else if (rCOFNormalized <= pRiskInfo.COFLowDivider)
                                        {
                                            xIndex = 1;
                                            xLevel = COFLevel.Low;
                                        }
                                        else if (rCOFNormalized <= pRiskInfo.COFHighDivider)
                                        {
                                            xIndex = 2;
                                            xLevel = COFLevel.Medium;
                                        }
                                        else if (rCOFNormalized <= pRiskInfo.COFVeryHighDivider)
                                        {
                                            xIndex = 3;
                                            xLevel = COFLevel.High;
                                        }
                                        else
                                        {
                                            xIndex = 4;
                                            xLevel = COFLevel.VeryHigh;
                                        }
                                    }

                                    // The row is LOF and the column is COF, matching how the
                                    // matrix was filled from RiskMatrices.
                                    pResult.RiskLevel = matrix[yIndex, xIndex];
                                }
                            }
                            else
                            {
                                // Raw values, with no scaling. Only the GIS join copies TotalLOF;
                                // the ML join fills LOF from the prediction score and does not set
                                // TotalLOF, so LOF is read in its place.
                                float rTotalLOF = bUseGISData ? pResult.TotalLOF : pResult.LOF;
                                float rROF = pResult.COF;

                                // Uses the same band layout as the normalized path, but the
                                // Breaker thresholds are in the units of the raw values. They must
                                // ascend within each axis for the upper bands to be reachable.
                                // Example with LOFLowBreaker 2 and LOFHighBreaker 5: a value of 5
                                // gives row 2 and 6 gives row 3.
                                if (pRiskInfo.RiskMatrixType == 0) //3x3
                                {
                                    if (rTotalLOF <= pRiskInfo.LOFLowBreaker)
                                    {
                                        yIndex = 1;
                                        yLevel = COFLevel.Low;
                                    }
                                    else if (rTotalLOF <= pRiskInfo.LOFHighBreaker)
                                    {
                                        yIndex = 2;
                                        yLevel = COFLevel.Medium;
                                    }
                                    else
                                    {
                                        yIndex = 3;
                                        yLevel = COFLevel.High;
                                    }

                                    if (rROF <= pRiskInfo.COFLowBreaker)
                                    {
                                        xIndex = 1;
                                        xLevel = COFLevel.Low;
                                    }
                                    else if (rROF <= pRiskInfo.COFHighBreaker)
                                    {
                                        xIndex = 2;
                                        xLevel = COFLevel.Medium;
                                    }
                                    else
                                    {
                                        xIndex = 3;
                                        xLevel = COFLevel.High;
                                    }
                                }
                                else if (pRiskInfo.RiskMatrixType == 1) //4x4
                                {
                                    if (rTotalLOF <= pRiskInfo.LOFLowBreaker)
                                    {
                                        yIndex = 1;
                                        yLevel = COFLevel.Low;
                                    }
                                    else if (rTotalLOF <= pRiskInfo.LOFHighBreaker)
                                    {
                                        yIndex = 2;
                                        yLevel = COFLevel.Medium;
                                    }
                                    else if (rTotalLOF <= pRiskInfo.LOFVeryHighBreaker)
                                    {
                                        yIndex = 3;
                                        yLevel = COFLevel.High;
                                    }
                                    else
                                    {
                                        yIndex = 4;
                                        yLevel = COFLevel.VeryHigh;
                                    }

                                    if (rROF <= pRiskInfo.COFLowBreaker)
                                    {
                                        xIndex = 1;
                                        xLevel = COFLevel.Low;
                                    }
                                    else if (rROF <= pRiskInfo.COFHighBreaker)
                                    {
                                        xIndex = 2;
                                        xLevel = COFLevel.Medium;
                                    }
                                    else if (rROF <= pRiskInfo.COFVeryHighBreaker)
                                    {
                                        xIndex = 3;
                                        xLevel = COFLevel.High;
                                    }
                                    else
                                    {
                                        xIndex = 4;
                                        xLevel = COFLevel.VeryHigh;
                                    }
                                }
                                else
                                {
                                    // As on the normalized path, only matrix types other than 0
                                    // and 1 read the VeryLow breakers and row or column 0.
                                    if (rTotalLOF <= pRiskInfo.LOFVeryLowBreaker)
                                    {
                                        yIndex = 0;
                                        yLevel = COFLevel.VeryLow;
                                    }
                                    else if (rTotalLOF <= pRiskInfo.LOFLowBreaker)
                                    {
                                        yIndex = 1;
                                        yLevel = COFLevel.Low;
                                    }
                                    else if (rTotalLOF <= pRiskInfo.LOFHighBreaker)
                                    {
                                        yIndex = 2;
                                        yLevel = COFLevel.Medium;
                                    }
                                    else if (rTotalLOF <= pRiskInfo.LOFVeryHighBreaker)
                                    {
                                        yIndex = 3;
                                        yLevel = COFLevel.High;
                                    }
                                    else
                                    {
                                        yIndex = 4;
                                        yLevel = COFLevel.VeryHigh;
                                    }

                                    if (rROF <= pRiskInfo.COFVeryLowBreaker)
                                    {
                                        xIndex = 0;
                                        xLevel = COFLevel.VeryLow;
                                    }
                                    else if (rROF <= pRiskInfo.COFLowBreaker)
                                    {
                                        xIndex = 1;
                                        xLevel = COFLevel.Low;
                                    }
                                    else if (rROF <= pRiskInfo.COFHighBreaker)
                                    {
                                        xIndex = 2;
                                        xLevel = COFLevel.Medium;
                                    }
                                    else if (rROF <= pRiskInfo.COFVeryHighBreaker)
                                    {
                                        xIndex = 3;
                                        xLevel = COFLevel.High;
                                    }
                                    else
                                    {
                                        xIndex = 4;
                                        xLevel = COFLevel.VeryHigh;
                                    }
                                }

                                // This path has no maxima guard, so it always assigns a level,
                                // even when every value is zero.
                                pResult.RiskLevel = matrix[yIndex, xIndex];
                            }
                        }

                        // Written for every result of the non-rank methods, as null when no band
                        // was chosen.
                        pResult.LOFLevel = yLevel;
                        pResult.COFLevel = xLevel;
                    }
                }

                // The list holds only assets present in both inputs, because the inner join drops
                // any asset found on one side only.
                return results;
            }
            catch(Exception ex)
            {
                // The exception is discarded and the caller receives null, the same as when
                // prediction data is missing.
                return null;
            }
            finally
            {
                Cursor.Current = Cursors.Default; // finish with the wait cursor
            }
        }

        #region R&R Tree

        #region Home Page
        /// <summary>
        /// Opens the rehabilitation decision tree for the active asset type once that type passes
        /// the checks. Otherwise it shows a warning and returns.
        /// </summary>
        public static void LaunchRehabDecisionTree()
        {
            // The asset register info is read once. Its active asset type is used in the checks
            // and again in the analysis-name lookup.
            AssetRegInfo pAssetInfo = AssetService.GetInstance().AssetRegInfo;

            // Water systems accept only the type returned by GetPipeAssetType. Other systems
            // accept the fixed type values 8 and 0.
            if (pAssetInfo.IsWater())
            {
                if (pAssetInfo.GetActiveAssetType() != pAssetInfo.GetPipeAssetType())
                {
                    ServiceModule.ShowMsg("R&R diagram is available for pipe assets only.", MessageCategory.Warning);
                    return;
                }
            }
            else
            {
                if (pAssetInfo.GetActiveAssetType() != 8
                    && pAssetInfo.GetActiveAssetType() != 0)
                {
                    ServiceModule.ShowMsg("R&R diagram is available for pipe and manhole assets only.", MessageCategory.Warning);
                    return;
                }
            }

            // The active rehabilitation analysis name for this asset type decides between creating
            // an analysis and opening the existing one.
            string AnalysisName = AssetService.GetInstance().GetActiveAssetAnalysisName(pAssetInfo.GetActiveAssetType(), AssetNameType.Rehabilitation);
            // Null and empty both count as no analysis yet, so a new one is created through
            // DocWinData instead of opened.
            if (string.IsNullOrEmpty(AnalysisName))
            {
                DocWinData.Instance.CreateNewAssetAnalysis(AssetNameType.Rehabilitation);
            }
            else
                EditRehabInfo(AnalysisName);//Load current one
        }

        #endregion
        #endregion
}
#endregion

}
