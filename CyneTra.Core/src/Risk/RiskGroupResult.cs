/*
 * Holds one risk group's summary and computes it from the group's assets in GroupRisk. GroupRisk
 * fills in the length and customer totals, the group risk figures under one of three schemes, and
 * the minimum and maximum score and level. It also writes each asset's weighted risk values. When
 * weighting is used, the caller passes a normalizing total that spans all groups.
 */
using CyneTra.Core.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.Risk
{
    public class RiskGroupResult
    {
        /// <summary>
        /// 组的名称
        /// </summary>
        [DisplayName("Risk Group")]
        public string Name { get; set; }

        /// <summary>
        /// 组内资产的个数
        /// </summary>
        [DisplayName("Number of Assets")]
        public int Count
        {
            // Read live from RiskResults, so it has no setter and is 0 while the list is null.
            get 
            {
                if (RiskResults == null) return 0;
                
                return RiskResults.Count; 
            }
        }

        /// <summary>
        /// 组内管线长度
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// 组内资产归一化风险平均值
        /// </summary>
        [DisplayName("Avg Normalized Risk")]
        public double AvgNormRisk { get; set; }

        /// <summary>
        /// 组内资产风险值平均值
        /// </summary>
        [DisplayName("Avg Risk Score")]
        public double AvgRisk { get; set; }

        /// <summary>
        /// 组内资产的最小风险等级
        /// </summary>
        public RiskLevel MinRiskLevel { get; set; }

        /// <summary>
        /// 组内资产的最大风险等级
        /// </summary>
        public RiskLevel MaxRiskLevel { get; set; }

        /// <summary>
        /// 组内资产的最小风险值
        /// </summary>
        [DisplayName("Min Risk Score")]
        public double MinRisk { get; set; }

        /// <summary>
        /// 组内资产的最大风险值
        /// </summary>
        [DisplayName("Max Risk Score")]
        public double MaxRisk { get; set; }

        /// <summary>
        /// 可能中断服务的客户总数
        /// </summary>
        [DisplayName("Isolated Customers")]
        public int IsolateCount { get; set; }

        /// <summary>
        /// 低水压信息
        /// </summary>
        [DisplayName("Low Pressure Customers")]
        public int LowPressCount { get; set; }

        /// <summary>
        /// 組內風險資產
        /// </summary>
        public List<RiskResult> RiskResults { get; set; }

        public void GroupRisk(bool bApplyRiskWeighting, GroupRiskNormMethod nNormMethod = GroupRiskNormMethod.Count, double rTotalWeight = 0)
        {
            // A null or empty list returns at once, leaving every figure from an earlier call as
            // it was.
            if (RiskResults == null || RiskResults.Count < 1) return;

            // Length is rounded to one decimal place, while the customer counts are plain integer
            // sums.
            Length = Math.Round(RiskResults.Sum(p => p.Length),1);
            IsolateCount = RiskResults.Sum(p => p.IsolateCount);
            LowPressCount = RiskResults.Sum(p => p.LowPressCount);

            // Without weighting, AvgNormRisk and AvgRisk hold the sums of the assets' values
            // rounded to 2 places, and each asset's weighted values simply copy its raw ones.
            if (!bApplyRiskWeighting)
            {
                AvgNormRisk = Math.Round(RiskResults.Sum(p => p.NormalizedRisk), 2);
                AvgRisk = Math.Round(RiskResults.Sum(p => p.RiskScore), 2);

            foreach (var asset in RiskResults)
            {
                if (asset == null) continue;
                    asset.WeightedRiskScore = asset.RiskScore;
                    asset.WeightedNormalizedRisk = asset.NormalizedRisk;
                }
            }
            else
            {
                // Under Count the group figures are arithmetic means rounded to 2 places, and
                // assets again keep their raw values as weighted values.
                if (nNormMethod == GroupRiskNormMethod.Count)
                {
                    AvgNormRisk = Math.Round(RiskResults.Average(p => p.NormalizedRisk), 2);
                    AvgRisk = Math.Round(RiskResults.Average(p => p.RiskScore), 2);

                    foreach (var asset in RiskResults)
                    {
                        if (asset == null) continue;
                        asset.WeightedRiskScore = asset.RiskScore;
                        asset.WeightedNormalizedRisk = asset.NormalizedRisk;
                    }
                }
                else
                {
                    foreach (var asset in RiskResults)
                    {
                        if (asset == null) continue;

                        // Each asset's weight is its share of rTotalWeight under the chosen
                        // measure. For example, a pipe 50 long with a total length of 200 gets
                        // 0.25, so a RiskScore of 8 becomes 2.0. If rTotalWeight is not positive,
                        // the weight stays 0 and the weighted values become 0.
                        double weight = 0;

                        if (nNormMethod == GroupRiskNormMethod.Length && rTotalWeight > 0)
                            weight = asset.Length / rTotalWeight;
                        else if (nNormMethod == GroupRiskNormMethod.IsolatedCustomers && rTotalWeight > 0)
                            weight = asset.IsolateCount / rTotalWeight;
                        else if (nNormMethod == GroupRiskNormMethod.LowPressureCustomers && rTotalWeight > 0)
                            weight = asset.LowPressCount / rTotalWeight;


                    asset.WeightedRiskScore = (float)(asset.RiskScore * weight);
                    asset.WeightedNormalizedRisk = (float)(asset.NormalizedRisk * weight);
                    }

                // The group figures are the sums of the weighted values rounded to 3 places; since
                // the weights come from a total over all groups, these sums across groups add up
                // to the overall weighted mean.
                AvgNormRisk = Math.Round(RiskResults.Sum(p => p.WeightedNormalizedRisk), 3);
                AvgRisk = Math.Round(RiskResults.Sum(p => p.WeightedRiskScore), 3);
                }
            }

            // The minimum and maximum levels and scores are taken over every asset whatever the
            // scheme, with the scores rounded to 2 places.
            MinRiskLevel = RiskResults.Min(p => p.RiskLevel);
            MaxRiskLevel = RiskResults.Max(p => p.RiskLevel);

            MinRisk = Math.Round(RiskResults.Min(p => p.RiskScore), 2);
            MaxRisk = Math.Round(RiskResults.Max(p => p.RiskScore), 2);
        }


    }
}
