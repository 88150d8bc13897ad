using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.GraphTree;

/// <summary>
/// Finds the shortest path between the map's start and end nodes over the links' model lengths
/// (Edge.Cost; the drawn length where a link has none), searching best-first from the start.
/// </summary>
public class SearchEngine
{
    public Map Map { get; set; }

    public SearchEngine(Map pMap)
    {
        Map = pMap;
    }

    /// <summary>
    /// The nodes of the shortest path from StartNode to EndNode, start first (also kept in
    /// Map.ShortestPath); an empty list when no path joins them.
    /// </summary>
    public List<Node> GetShortestPathAstart()
    {
        List<Node> pPath = new List<Node>();
        Node pStart = Map?.StartNode, pEnd = Map?.EndNode;
        if (pStart == null || pEnd == null) return pPath;

        foreach (Node pNode in Map.Nodes)
        {
            pNode.Visited = false;
            pNode.MinCostToStart = null;
            pNode.NearestToStart = null;
        }
        pStart.MinCostToStart = 0;
        List<Node> pOpen = new List<Node> { pStart };
        while (pOpen.Count > 0)
        {
            Node pNode = pOpen.OrderBy(p => p.MinCostToStart.Value).First();
            pOpen.Remove(pNode);
            if (pNode.Visited) continue;
            pNode.Visited = true;
            if (pNode == pEnd) break;
            foreach (Edge pEdge in pNode.Connections)
            {
                Node pNext = pEdge.ConnectedNode;
                if (pNext == null || pNext.Visited) continue;
                double rCost = pNode.MinCostToStart.Value + (pEdge.Cost > 0 ? pEdge.Cost : Math.Max(pEdge.Length, 0));
                if (pNext.MinCostToStart == null || rCost < pNext.MinCostToStart)
                {
                    pNext.MinCostToStart = rCost;
                    pNext.NearestToStart = pNode;
                    pOpen.Add(pNext);
                }
            }
        }
        if (!pEnd.Visited) return pPath;
        for (Node pNode = pEnd; pNode != null; pNode = pNode.NearestToStart) pPath.Insert(0, pNode);
        Map.ShortestPath = pPath;
        return pPath;
    }
}
