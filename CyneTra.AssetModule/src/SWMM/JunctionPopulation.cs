using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// The population served at one sewer junction, read for the population-based peaking factor.
    /// </summary>
    public class JunctionPopulation
    {
        public string AssetId { get; set; }
        public double Population { get; set; }

        /// <summary>
        /// For every node, the population of all junctions that drain to it, its own included.
        /// Each junction's population is carried downstream along conduits, pumps, orifices, weirs
        /// and outlets, and counted once per node even where flow paths split and join again.
        /// </summary>
        public static Dictionary<string, double> AggregatUpstreamPopulation(SWMMModelInfo pModelInfo, Dictionary<string, JunctionPopulation> pPopulationDict)
        {
            var pResults = new Dictionary<string, double>();
            if (pModelInfo == null || pPopulationDict == null) return pResults;

            var pLinks = new List<(string From, string To)>();
            pLinks.AddRange((pModelInfo.Conduits ?? new List<Conduit>()).Where(p => p.Active).Select(p => (p.FromNodeId, p.ToNodeId)));
            pLinks.AddRange((pModelInfo.Pumps ?? new List<Pump>()).Where(p => p.Active).Select(p => (p.FromNodeId, p.ToNodeId)));
            pLinks.AddRange((pModelInfo.Orifices ?? new List<Orifice>()).Where(p => p.Active).Select(p => (p.FromNodeId, p.ToNodeId)));
            pLinks.AddRange((pModelInfo.Weirs ?? new List<Weir>()).Where(p => p.Active).Select(p => (p.FromNodeId, p.ToNodeId)));
            pLinks.AddRange((pModelInfo.Outlets ?? new List<Outlet>()).Where(p => p.Active).Select(p => (p.FromNodeId, p.ToNodeId)));
            var pDownstream = pLinks.Where(p => !string.IsNullOrEmpty(p.From) && !string.IsNullOrEmpty(p.To))
                                    .GroupBy(p => p.From).ToDictionary(g => g.Key, g => g.Select(p => p.To).ToList());

            foreach (var pair in pPopulationDict)
            {
                if (pair.Value == null || pair.Value.Population <= 0) continue;
                var pVisited = new HashSet<string> { pair.Key };
                var pQueue = new Queue<string>(pVisited);
                while (pQueue.Count > 0)
                {
                    string sNode = pQueue.Dequeue();
                    pResults.TryGetValue(sNode, out double rTotal);
                    pResults[sNode] = rTotal + pair.Value.Population;
                    if (!pDownstream.TryGetValue(sNode, out var pNext)) continue;
                    foreach (string sNext in pNext)
                    {
                        if (pVisited.Add(sNext)) pQueue.Enqueue(sNext);
                    }
                }
            }
            return pResults;
        }
    }
}
