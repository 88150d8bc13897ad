/*
 * A graph edge holding the node it leads to plus length, cost, name, direction and asset type;
 * ToString prints an arrow then that node.
 */
namespace CyneTra.Core.GraphTree;

public class Edge
{
    public double Length { get; set; }
    public double Cost { get; set; }
    public Node ConnectedNode { get; set; }
    public string Name { get; set; }
    public int Direction { get; set; }
    public int AssetType { get; set; }

    public override string ToString()
    {
        return "-> " + ConnectedNode.ToString();
    }
}
