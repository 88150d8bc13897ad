/*
 * Holds one risk analysis setup and its outputs: the LOF and COF item lists and their display
 * names, the risk matrix, classification dividers and breakers, weighting switches, risk
 * categories and the computed RiskResults and summaries. CopyProjectSettings pulls the
 * project-wide values from an AssetRegInfo into these fields, so an analysis starts from the
 * project's settings. GetLOFCOFAlias turns the ordered name lists into LOFn and COFn keys.
 * GetUnweightedResults copies RiskResults and divides each LOFn or COFn value by the weight of the
 * item at the same position. Both rely on list position matching the numbered fields on
 * RiskResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.Core.Risk
{
    /// <summary>
    /// Risk 工具的主信息
    /// </summary>
    public class RiskInfo
    {
        public string Name { get; set; }

        public string Comment { get; set; }

        public string SavedSelection { get; set; }

        public string SavedQuery { get; set; }

        public RiskScope RiskScope { get; set; } = RiskScope.All;

        /// <summary>
        /// Assigned by CopyProjectSettings from the project's list, so the same list object is
        /// shared with that AssetRegInfo and edits to its rows show in both.
        /// </summary>
        public List<RiskMatrix> RiskMatrices;

        /// <summary>
        /// Position in this list decides which LOF field an item's weight applies to: the item at
        /// index 0 unweights LOF1, index 1 unweights LOF2, and so on up to LOF40.
        /// </summary>
        public List<COFItemInfo> LOFItems;

        /// <summary>
        /// Same positional rule as LOFItems, applied to COF1 through COF60.
        /// </summary>
        public List<COFItemInfo> COFItems;

        /// <summary>
        /// Display names in LOF order; GetLOFCOFAlias maps the entry at index i to the key
        /// LOF{i+1}.
        /// </summary>
        public List<string> LOFList;

        /// <summary>
        /// Display names in COF order, mapped the same way to the key COF{i+1}.
        /// </summary>
        public List<string> COFList;

        /// <summary>
        /// 风险计算结果
        /// </summary>
        public List<RiskResult> RiskResults;

        public List<RiskSummary> RiskSummaries;

        /// <summary>
        /// 用来分组着色的信息
        /// </summary>
        public RiskGroupInfo RiskGroupingInfo;

        /// <summary>
        /// 拷贝 Risk Project 的设置
        /// </summary>
        public void CopyProjectSettings(AssetRegInfo pRegInfo)
        {
            // Every value is overwritten from pRegInfo, so a null pRegInfo throws before anything
            // is copied. The LOF and COF breaker fields and DividedByValue are not copied and keep
            // the values this instance already holds, while risk breakers 1 to 4 are copied.
            LOFDataSource = pRegInfo.LOFDataSource;
            RiskCaculationMethod = pRegInfo.RiskCaculationMethod;
            RiskMatrixType = pRegInfo.RiskMatrixType;
            RiskMatrices = pRegInfo.RiskMatrices;

            LOFVeryLowDivider = pRegInfo.LOFVeryLowDivider;
            LOFLowDivider     = pRegInfo.LOFLowDivider;
            LOFHighDivider    = pRegInfo.LOFHighDivider;
            LOFVeryHighDivider= pRegInfo.LOFVeryHighDivider;
            LOFUsePeakValue = pRegInfo.LOFUsePeakValue;

            COFVeryLowDivider = pRegInfo.COFVeryLowDivider;
            COFLowDivider = pRegInfo.COFLowDivider;
            COFHighDivider = pRegInfo.COFHighDivider;
            COFVeryHighDivider = pRegInfo.COFVeryHighDivider;
            COFUsePeakValue = pRegInfo.COFUsePeakValue;

            ApplyRiskWeighting = pRegInfo.ApplyRiskWeighting;
            LOFTotalWeighting = pRegInfo.LOFTotalWeighting;
            COFTotalWeighting = pRegInfo.COFTotalWeighting;

            RiskRatingUseAbsoluteValues = pRegInfo.RiskRatingUseAbsoluteValues;

            RiskCategory1 = pRegInfo.RiskCategory1;
            RiskCategory2 = pRegInfo.RiskCategory2;
            RiskCategory3 = pRegInfo.RiskCategory3;
            RiskCategory4 = pRegInfo.RiskCategory4;
            RiskBreaker1 = pRegInfo.RiskBreaker1;
            RiskBreaker2 = pRegInfo.RiskBreaker2;
            RiskBreaker3 = pRegInfo.RiskBreaker3;
            RiskBreaker4 = pRegInfo.RiskBreaker4;
        }

        /// <summary>
        /// 返回 LOF1- LOF40, COF1 - COF60 的别名
        /// </summary>
        /// <returns></returns>
        public Dictionary<string,string> GetLOFCOFAlias()
        {
            // Keys are built from list position, not from the names: LOFList ["Age", "Material"]
            // gives LOF1 mapped to Age and LOF2 mapped to Material. The LOF and COF prefixes keep
            // the two loops from overwriting each other. A null or empty list just leaves its keys
            // out, so the result can be empty but is never null.
            Dictionary<string, string> retV = new Dictionary<string, string>();
            // Risk 的数据特点是 LOF1, LOF2, LOF3...
            if(this.LOFList !=null && LOFList.Count>0)
            {
                for (int i = 0; i < LOFList.Count; i++)
                {
                    retV[$"LOF{i+1}"] = LOFList[i];
                }
            }

            if (this.COFList !=null && COFList.Count>0)
            {
                for (int i = 0; i < COFList.Count; i++)
                {
                    retV[$"COF{i+1}"] = COFList[i];
                }
            }

            return retV;
        }

        /// <summary>
        /// Returns a new list of copied results with each LOFn and COFn value divided by its item's
        /// weight, leaving RiskResults itself unchanged. Totals such as TotalLOF, COF and RiskScore
        /// are copied as they are. Returns null, not an empty list, when there are no results.
        /// </summary>
        public List<RiskResult> GetUnweightedResults()
        {
            if (RiskResults == null || RiskResults.Count < 1)
                return null;

            // Clone is a memberwise copy, so the float fields can be scaled without touching the
            // stored results, while reference fields such as the input-value arrays stay shared. A
            // null entry stays null in the copy.
            List<RiskResult> retV = (from p in this.RiskResults select p?.Clone()).ToList();

            if (this.LOFItems != null && LOFItems.Count > 0)
            {
                // LOF and COF are handled in separate passes because they map to different field
                // sets; when a pass is skipped, those values stay exactly as weighted.
                SetUnweightedLOFCOFValue(this.LOFItems, retV, true);
            }
            if (this.COFItems != null && COFItems.Count > 0)
            {
                SetUnweightedLOFCOFValue(this.COFItems, retV, false);
            }

            return retV;
        }

        /// <summary>
        /// Works in place on pRiskResults: for every result, the item at index i-1 scales field
        /// LOFi when bIsLOF is true and COFi when it is false. Items past position 40 on the LOF
        /// side or 60 on the COF side have no case and change nothing.
        /// </summary>
        private void SetUnweightedLOFCOFValue(List<COFItemInfo> pLOFCOFItems, List<RiskResult> pRiskResults, bool bIsLOF = false)
        {
            int rows = pLOFCOFItems.Count;

            if (rows <= 0)
                return;
            try
            {
                foreach (var risk in pRiskResults)
                {
                    for (int i = 1; i <= pLOFCOFItems.Count; i++)
                    {
                        var weight = pLOFCOFItems[i-1].Weight;
                        // A zero weight is treated as 1, so the field is left unchanged instead of
                        // being divided by zero.
                        if (weight == 0F)
                            weight = 1F;

                        // Undo the weighting
                        weight = 1F / weight;
                        // Example: a weight of 2 gives a factor of 0.5, so a weighted LOF1 of 6
                        // becomes 3; a weight of 0.25 gives a factor of 4.
                        if (bIsLOF)
                        {
                            switch (i)
                            {
                                // Each case multiplies one named property, since RiskResult
                                // exposes the components as separate fields rather than as an
                                // indexed collection.
                                case 1: risk.LOF1 *= weight; break;
                                case 2: risk.LOF2 *= weight; break;
                                case 3: risk.LOF3 *= weight; break;
                                case 4: risk.LOF4 *= weight; break;
                                case 5: risk.LOF5 *= weight; break;
                                case 6: risk.LOF6 *= weight; break;
                                case 7: risk.LOF7 *= weight; break;
                                case 8: risk.LOF8 *= weight; break;
                                case 9: risk.LOF9 *= weight; break;
                                case 10: risk.LOF10 *= weight; break;
                                case 11: risk.LOF11 *= weight; break;
                                case 12: risk.LOF12 *= weight; break;
                                case 13: risk.LOF13 *= weight; break;
                                case 14: risk.LOF14 *= weight; break;
                                case 15: risk.LOF15 *= weight; break;
                                case 16: risk.LOF16 *= weight; break;
                                case 17: risk.LOF17 *= weight; break;
                                case 18: risk.LOF18 *= weight; break;
                                case 19: risk.LOF19 *= weight; break;
                                case 20: risk.LOF20 *= weight; break;
                                case 21: risk.LOF21 *= weight; break;
                                case 22: risk.LOF22 *= weight; break;
                                case 23: risk.LOF23 *= weight; break;
                                case 24: risk.LOF24 *= weight; break;
                                case 25: risk.LOF25 *= weight; break;
                                case 26: risk.LOF26 *= weight; break;
                                case 27: risk.LOF27 *= weight; break;
                                case 28: risk.LOF28 *= weight; break;
                                case 29: risk.LOF29 *= weight; break;
                                case 30: risk.LOF30 *= weight; break;
                                case 31: risk.LOF31 *= weight; break;
                                case 32: risk.LOF32 *= weight; break;
                                case 33: risk.LOF33 *= weight; break;
                                case 34: risk.LOF34 *= weight; break;
                                case 35: risk.LOF35 *= weight; break;
                                case 36: risk.LOF36 *= weight; break;
                                case 37: risk.LOF37 *= weight; break;
                                case 38: risk.LOF38 *= weight; break;
                                case 39: risk.LOF39 *= weight; break;
                                case 40: risk.LOF40 *= weight; break;
                            }
                        }
                        else
                        {
                            switch (i)
                            {
                                // The COF side uses the same mapping as the LOF side but runs up
                                // to COF60, matching the 60 COF properties on RiskResult.
                                case 1: risk.COF1 *= weight; break;
                                case 2: risk.COF2 *= weight; break;
                                case 3: risk.COF3 *= weight; break;
                                case 4: risk.COF4 *= weight; break;
                                case 5: risk.COF5 *= weight; break;
                                case 6: risk.COF6 *= weight; break;
                                case 7: risk.COF7 *= weight; break;
                                case 8: risk.COF8 *= weight; break;
                                case 9: risk.COF9 *= weight; break;
                                case 10: risk.COF10 *= weight; break;
                                case 11: risk.COF11 *= weight; break;
                                case 12: risk.COF12 *= weight; break;
                                case 13: risk.COF13 *= weight; break;
                                case 14: risk.COF14 *= weight; break;
                                case 15: risk.COF15 *= weight; break;
                                case 16: risk.COF16 *= weight; break;
                                case 17: risk.COF17 *= weight; break;
                                case 18: risk.COF18 *= weight; break;
                                case 19: risk.COF19 *= weight; break;
                                case 20: risk.COF20 *= weight; break;
                                case 21: risk.COF21 *= weight; break;
                                case 22: risk.COF22 *= weight; break;
                                case 23: risk.COF23 *= weight; break;
                                case 24: risk.COF24 *= weight; break;
                                case 25: risk.COF25 *= weight; break;
                                case 26: risk.COF26 *= weight; break;
                                case 27: risk.COF27 *= weight; break;
                                case 28: risk.COF28 *= weight; break;
                                case 29: risk.COF29 *= weight; break;
                                case 30: risk.COF30 *= weight; break;
                                case 31: risk.COF31 *= weight; break;
                                case 32: risk.COF32 *= weight; break;
                                case 33: risk.COF33 *= weight; break;
                                case 34: risk.COF34 *= weight; break;
                                case 35: risk.COF35 *= weight; break;
                                case 36: risk.COF36 *= weight; break;
                                case 37: risk.COF37 *= weight; break;
                                case 38: risk.COF38 *= weight; break;
                                case 39: risk.COF39 *= weight; break;
                                case 40: risk.COF40 *= weight; break;
                                case 41: risk.COF41 *= weight; break;
                                case 42: risk.COF42 *= weight; break;
                                case 43: risk.COF43 *= weight; break;
                                case 44: risk.COF44 *= weight; break;
                                case 45: risk.COF45 *= weight; break;
                                case 46: risk.COF46 *= weight; break;
                                case 47: risk.COF47 *= weight; break;
                                case 48: risk.COF48 *= weight; break;
                                case 49: risk.COF49 *= weight; break;
                                case 50: risk.COF50 *= weight; break;
                                case 51: risk.COF51 *= weight; break;
                                case 52: risk.COF52 *= weight; break;
                                case 53: risk.COF53 *= weight; break;
                                case 54: risk.COF54 *= weight; break;
                                case 55: risk.COF55 *= weight; break;
                                case 56: risk.COF56 *= weight; break;
                                case 57: risk.COF57 *= weight; break;
                                case 58: risk.COF58 *= weight; break;
                                case 59: risk.COF59 *= weight; break;
                                case 60: risk.COF60 *= weight; break;
                            }
                        }
                    }
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// This integer code and the two below are overwritten with the project's values by
        /// CopyProjectSettings.
        /// </summary>
        public int LOFDataSource = 1;
        /// <summary>
        /// Consequence Assessment
        /// </summary>
        public int RiskCaculationMethod = 1;

        /// <summary>
        /// 3-Tier or 5-Tier
        /// </summary>
        public int RiskMatrixType = 0;

        /// <summary>
        /// 最低值分级
        /// </summary>
        public bool DividedByValue = false;

        #region 3  parameters for LOF and COF 

        /// <summary>
        /// 建议不能使用 BindingDouble 来做绑定
        /// Calculation 页面上，很难修改为合理的值
        /// </summary>
        public double LOFVeryLowDivider = 0.1;
        /// <summary>
        /// The four LOF dividers default to the increasing values 0.1, 0.2, 0.8 and 0.9, and
        /// CopyProjectSettings replaces all four.
        /// </summary>
        public double LOFLowDivider = 0.2;
        public double LOFHighDivider = 0.8;
        public double LOFVeryHighDivider = 0.9;

        /// <summary>
        /// Each default breaker is 100 times the matching default divider, from 10 for 0.1 up to 90
        /// for 0.9. Unlike the dividers, the breakers are left alone by CopyProjectSettings.
        /// </summary>
        public double LOFVeryLowBreaker = 10.0;
        public double LOFLowBreaker = 20.0;
        public double LOFHighBreaker = 80.0;
        public double LOFVeryHighBreaker = 90.0;

        public bool LOFUsePeakValue = false;

        /// <summary>
        /// The COF dividers mirror the LOF defaults and are likewise copied from the project.
        /// </summary>
        public double COFVeryLowDivider = 0.1;
        public double COFLowDivider = 0.2;
        public double COFHighDivider = 0.8;
        public double COFVeryHighDivider = 0.9;

        /// <summary>
        /// The COF breakers share the LOF breaker defaults and also keep their own values through
        /// CopyProjectSettings.
        /// </summary>
        public double COFVeryLowBreaker = 10.0;
        public double COFLowBreaker = 20.0;
        public double COFHighBreaker = 80.0;
        public double COFVeryHighBreaker = 90.0;

        public bool COFUsePeakValue = false;

        #endregion

        #region weighting 

        /// <summary>
        /// CopyProjectSettings copies the weighting switch and both total weightings; the two
        /// totals default to 0.5 each, which sums to 1.
        /// </summary>
        public bool ApplyRiskWeighting = false;
        public double LOFTotalWeighting = 0.5;
        public double COFTotalWeighting = 0.5;

        /// <summary>
        /// Also copied from the project by CopyProjectSettings.
        /// </summary>
        public bool RiskRatingUseAbsoluteValues = false;

        #endregion

        #region Risk Categories

        /// <summary>
        /// The category defaults rise from 0.05 to 0.50 while the breakers below fall from 95 to
        /// 30, so category 1 pairs the smallest category value with the largest breaker. All eight
        /// are virtual and are overwritten by CopyProjectSettings.
        /// </summary>
        public virtual double RiskCategory1 { get; set; } = 0.05;
        public virtual double RiskCategory2 { get; set; } = 0.10;
        public virtual double RiskCategory3 { get; set; } = 0.20;
        public virtual double RiskCategory4 { get; set; } = 0.50;

        /// <summary>
        /// Risk Category 对应的 Breakers
        /// </summary>
        public virtual double RiskBreaker1 { get; set; } = 95.0;
        public virtual double RiskBreaker2 { get; set; } = 80.0;
        public virtual double RiskBreaker3 { get; set; } = 60.0;
        public virtual double RiskBreaker4 { get; set; } = 30.0;

        #endregion
    }
}
