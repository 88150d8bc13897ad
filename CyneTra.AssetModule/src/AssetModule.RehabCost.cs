/*
 * Picks rehabilitation cost records and prices them. GetRehabCostRec narrows a cost table by
 * method name, then by material, diameter band and depth band; each step after the name match is
 * kept only if it leaves at least one row. The string overload of GetRehabCost splits a "+"-joined
 * method list, finds a record for each method and adds up their prices from the RehabCost
 * overload, which picks a formula by RehabCostOption. GetReplacementRehabCost tries "Replacement"
 * first and then "Replace".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyneTra.Application;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    public partial class AssetModule
    {
        public static RehabCost? GetRehabCostRec(string sRehabMethod, string sPipeMaterial, Double rDiameter, Double rDepth, List<RehabCost>? pRehabCosts)
        {
            // A blank method, a null list or an empty list gives null.
            if ((string.IsNullOrWhiteSpace(sRehabMethod) == true) || (pRehabCosts == null) || (pRehabCosts.Count == 0))
                return (null);

            RehabCost? pCost = null;
            // The method-name filter is always applied, even if it leaves no rows; in that case
            // the method ends with null.
            var rows = pRehabCosts.Where(p => StringHandling.StrMatch(sRehabMethod, p.Name, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrWhiteSpace(sPipeMaterial) == false)
            {
                var materialRows = rows.Where(p => StringHandling.StrMatch(sPipeMaterial, p.AssetMaterial, StringComparison.OrdinalIgnoreCase));
                // The material filter is kept only if it leaves at least one row; otherwise rows
                // stay as matched by method alone.
                if (materialRows.Any() == true)
                    rows = materialRows;
            }

            if (rDiameter > 0)
            {
                // The band runs from the largest listed diameter not above rDiameter up to the
                // next larger one. With listed diameters 100, 150 and 300, a diameter of 200 gives
                // [150, 300), 400 gives [300, MaxValue), and 50 leaves rMinDiameter at 0 so no
                // diameter filter is applied.
                var diameters = rows.Where(p => p.Diameter > 0).Select(p => p.Diameter).Distinct().OrderBy(p => p).ToList();
                double rMinDiameter = 0.0; double rMaxDiameter = double.MaxValue;
                for (int i = 0; i < diameters.Count; ++i)
                {
                    if (rDiameter >= diameters[i])
                    {
                        rMinDiameter = diameters[i];
                        rMaxDiameter = ((i + 1) < diameters.Count) ? diameters[i + 1] : double.MaxValue;
                    }
                }

                if (rMinDiameter > 0)
                {
                    var diameterRows = rows.Where(p => p.Diameter >= rMinDiameter && p.Diameter < rMaxDiameter);
                    if (diameterRows.Any() == true)
                        rows = diameterRows;
                }
            }

            if (rDepth > 0)
            {
                // The band ends at the smallest listed depth at or above rDepth and starts at the
                // depth before it. With depths 1.5, 3 and 5, a depth of 2 gives (1.5, 3], 1 gives
                // (0, 1.5], and 6 leaves rMaxDepth at 0 so no depth filter is applied.
                var depths = rows.Where(p => p.Depth > 0).Select(p => p.Depth).Distinct().OrderBy(p => p).ToList();
                double rMinDepth = 0.0; double rMaxDepth = 0.0;
                foreach (var depth in depths)
                {
                    if (rDepth <= depth)
                    {
                        rMaxDepth = depth;
                        break;
                    }
                    else
                    {
                        rMinDepth = depth;
                    }
                }

                if (rMaxDepth > 0)
                {
                    var depthRows = rows.Where(p => p.Depth > rMinDepth && p.Depth <= rMaxDepth);
                    if (depthRows.Any() == true)
                        rows = depthRows;
                }
            }

            // Among the remaining rows, the one with the smallest diameter and then the smallest
            // depth wins; no rows gives null.
            pCost = rows.OrderBy(p => p.Diameter).ThenBy(p => p.Depth).FirstOrDefault();
            return (pCost);
        }
        public static Double GetRehabCost(string sRehabMethod, string sPipeMaterial, Double rDiameter, Double rLength, Double rDepth, RehabCostOption nRehabOption, List<RehabCost>? pRehabCosts)
        {
            if (string.IsNullOrEmpty(sRehabMethod))
                return 0.0;

            double value = 0.0;
            // Walks the "+"-separated method names one token at a time: "Lining+Replace" is priced
            // as "Lining" plus "Replace". A method with no matching record adds nothing.
            for (string sRemaining = sRehabMethod; !string.IsNullOrEmpty(sRemaining); sRemaining = StringHandling.TrimFirstToken(sRemaining, "+"))
            {
                string rehabMethod = StringHandling.GetFirstToken(sRemaining, "+");
                if (string.IsNullOrEmpty(rehabMethod))
                    break;

                RehabCost? pCost = GetRehabCostRec(rehabMethod, sPipeMaterial, rDiameter, rDepth, pRehabCosts);
                if (pCost != null)
                {
                    value += GetRehabCost(pCost, sPipeMaterial, rDiameter, rLength, rDepth, nRehabOption);
                }
            }
            return value;
        }
        private static Double GetReplacementRehabCost(string sPipeMaterial, Double rDiameter, Double rLength, Double rDepth, RehabCostOption nRehabOption, List<RehabCost>? pRehabCosts)
        {
            Double rValue = GetRehabCost("Replacement", sPipeMaterial, rDiameter, rLength, rDepth, nRehabOption, pRehabCosts);
            // "Replace" is tried only when "Replacement" prices at 0 or less.
            if (rValue <= 0)
                rValue = GetRehabCost("Replace", sPipeMaterial, rDiameter, rLength, rDepth, nRehabOption, pRehabCosts);
            return rValue;
        }

        public static Double GetRehabCost(RehabCost? pCost, string sPipeMaterial, Double rDiameter, Double rLength, Double rDepth, RehabCostOption nRehabOption)
        {
            if (pCost == null)
                return 0.0;

            // Setup, material and labor costs are always added. With Length_Diameter and both
            // sizes above 0, the price is CostPerSize × diameter × length. With Length and a
            // length above 0, it is CostPerLength × length; for example 50 × 10 + 100 + 20 + 30 =
            // 650. Any other case, including Length_Diameter with a zero diameter, falls back to
            // CostEach.
            if ((rDiameter > 0) && (rLength > 0) && (nRehabOption == RehabCostOption.Length_Diameter))
            {
                return (pCost.CostPerSize * rDiameter * rLength + pCost.SetupCost + pCost.MaterialCost + pCost.LaborCost);
            }
            else if ((rLength > 0) && (nRehabOption == RehabCostOption.Length))
            {
                return (pCost.CostPerLength * rLength + pCost.SetupCost + pCost.MaterialCost + pCost.LaborCost);
            }
            else
            {
                return (pCost.CostEach + pCost.SetupCost + pCost.MaterialCost + pCost.LaborCost);
            }
        }
    }
}
