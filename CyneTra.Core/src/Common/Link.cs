//Core.Common.Link.cs
using System.Collections.Generic;
using CyneTra.Core.Water;

namespace CyneTra.Core.Common;

/// <summary>
/// A network link between FromNodeId and ToNodeId, implementing ILink with an ID, active flag,
/// description, network index, output values and vertex list as settable properties.
/// </summary>
public class Link : ILink
{
    public string AssetId { get; set; }

    public bool Active { get; set; }

    public string Description { get; set; }

    public int NetworkIndex { get; set; }

    public string FromNodeId { get; set; }

    public string ToNodeId { get; set; }

    public List<Dictionary<string, float>> Output { get; set; }

    /// <summary>
    /// Points holds the vertices of the link's geometry in list order, each with an optional Z.
    /// </summary>
    public List<Vertix> Points { get; set; }

    public string GetOutputValue(string sParameter, int nDecimal, string sUnit)
    {
        return "";
    }

    public int TimeStep
    {
        get;
        set;
    }

    public FlowUnit FlowUnit
    {
        get;
        set;
    }

    public bool DisplayUnit
    {
        get;
        set;
    }

    public void SetDisplayUnit(bool displayUnit)
    {
    }

    void ILink.SetFlowUnit(FlowUnit flowUnit)
    {
    }

    void ILink.SetTimeStep(int nTimeStep)
    {
    }

    public int AssetType
    {
        get;
        set;
    }
}
