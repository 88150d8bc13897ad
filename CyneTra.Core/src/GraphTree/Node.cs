using System.Collections.Generic;

namespace CyneTra.Core.GraphTree;

/// <summary>A node of the network graph: its asset ID, location, links to its neighbours and search state.</summary>
public class Node
{
    public string Name { get; set; }
    public Point Point { get; set; }
    public List<Edge> Connections { get; set; } = new List<Edge>();
    public bool Visited { get; set; }

    /// <summary>The cost of the best path found so far from the start node (null: not reached).</summary>
    public double? MinCostToStart { get; set; }

    /// <summary>The node before this one on that best path.</summary>
    public Node NearestToStart { get; set; }

    public Node(string sName, double rX, double rY)
    {
        Name = sName;
        Point = new Point { X = rX, Y = rY };
    }

    public override string ToString()
    {
        return Name;
    }
}
