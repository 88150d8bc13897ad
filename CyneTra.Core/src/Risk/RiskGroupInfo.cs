/*
 * Groups assets' risk results and rolls up each group's totals through RiskGroupResult.GroupRisk.
 * GroupRisks decides whether weighting applies. When it does, it computes one normalizing total
 * across every group's assets, so each asset's weight is its share of the whole.
 * GetAssetRiskGroupDictionary turns the grouping into an asset-to-group lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace CyneTra.Core.Risk
{
    public class RiskGroupInfo
    {

        public string GroupField { get; set; }
        public RiskGroupOption GroupOption { get; set; } = RiskGroupOption.GroupField;

        public bool ApplyRiskWeighting { get; set; } = true;

        public GroupRiskNormMethod RiskNormMethod { get; set; } = GroupRiskNormMethod.Count;
        
        public List<RiskGroupResult> RiskGroupResults { get; set; }


        public double SymbolSize { get; set; } = 5;


        public void ClearResults()
        {
            // Empties the existing list but keeps the same instance; a null list stays null.
            if (RiskGroupResults != null) RiskGroupResults.Clear();
        }


        public void GroupRisks()
        {
            if (RiskGroupResults == null) return;

            if (!ApplyRiskWeighting)
            {
                foreach (var item in RiskGroupResults)
                    item.GroupRisk(false);
            }
            else
            {
                // All groups' assets are pooled before totalling, so an asset's weight is its
                // share across every group, not just within its own group.
                var riskResults = RiskGroupResults
                    .Where(p => p?.RiskResults != null)
                    .SelectMany(p => p.RiskResults)
                    .Where(p => p != null)
                    .ToList();

                var totalRiskWeight = GetTotalRiskWeight(riskResults, RiskNormMethod);

                // A zero total falls back to Count, which averages the plain scores; this covers
                // both Count itself and a measure that sums to zero, since GetTotalRiskWeight
                // returns 0 in both cases.
                var normMethod = totalRiskWeight > 0
                    ? RiskNormMethod
                    : GroupRiskNormMethod.Count;

                foreach (var item in RiskGroupResults)
                    item.GroupRisk(true, normMethod, totalRiskWeight);
            }
        }



        /// <summary>
        /// Sums the chosen measure over the pooled results, so Length over pipes of 30 and 70 gives
        /// 100; for Count or any method not listed it returns 0.
        /// </summary>
        private static double GetTotalRiskWeight(List<RiskResult> pRiskResults, GroupRiskNormMethod nNormMethod)
        {
            if (pRiskResults == null || pRiskResults.Count < 1) return 0;

            switch (nNormMethod)
            {
                case GroupRiskNormMethod.Length: return pRiskResults.Sum(p => p.Length);
                case GroupRiskNormMethod.IsolatedCustomers: return pRiskResults.Sum(p => p.IsolateCount);
              case GroupRiskNormMethod.LowPressureCustomers: return pRiskResults.Sum(p => p.LowPressCount);
            }

            return 0;
        }


        /// <summary>
        /// Groups with no name or no results are skipped, and an asset listed in two groups ends up
        /// mapped to the later one.
        /// </summary>
        public Dictionary<string, string> GetAssetRiskGroupDictionary()
        {
            var dictionary = new Dictionary<string, string>();

            if (RiskGroupResults != null)
            {
                foreach (var group in RiskGroupResults)
                {
                    var riskGroup = group.Name;
                    if (string.IsNullOrEmpty(riskGroup)) continue;

                    if (group.RiskResults == null) { continue; }

                    foreach (var asset in group.RiskResults)
                    {
                        if (string.IsNullOrEmpty(asset.AssetId)) continue;

                        dictionary[asset.AssetId] = riskGroup;
                    }
                }
            }

            return dictionary;
        }



    }
}
