/*
 * Reduces risk results to one per asset, keeping the highest-scoring one, and returns them sorted
 * by asset id.
 */
using CyneTra.Core.Risk;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        internal static List<RiskResult> CollapseRiskResults(IEnumerable<RiskResult> results, Func<RiskResult, float> scoreSelector)
        {
            // Keys ignore case, so "A1" and "a1" share one slot.
            var assetGroups = new System.Collections.Generic.Dictionary<string, RiskResult>(StringComparer.OrdinalIgnoreCase);
            // A null sequence yields an empty list.
            foreach (var result in results ?? Enumerable.Empty<RiskResult>())
            {
                if (result == null || string.IsNullOrWhiteSpace(result.AssetId))
                {
                    continue;
                }

                // Trims the caller's object in place, so " A1" and "A1" also merge.
                result.AssetId = result.AssetId.Trim();
                // Strict greater-than means that on equal scores the earliest result stays.
                if (!assetGroups.TryGetValue(result.AssetId, out var current) || scoreSelector(result) > scoreSelector(current))
                {
                    assetGroups[result.AssetId] = result;
                }
            }

            return assetGroups.Values.OrderBy(result => result.AssetId, StringComparer.OrdinalIgnoreCase).ThenBy(result => result.AssetId, StringComparer.Ordinal).ToList();
        }
    }
}
