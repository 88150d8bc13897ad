using System;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace CyneTra.Core.Water;

/// <summary>Kind of a water model curve (EPANET curve types, then the surge model's).</summary>
public enum WaterCurveType {
    VOLUME = 0,
    PUMP = 1,
    Pump = PUMP,
    EFFICIENCY = 2,
    HEADLOSS = 3,
    GENERIC = 4,
    Generic = GENERIC,
    VALVE = 5,
    Operation = 6,
    SurgeTankVol = 7
}

/// <summary>An (x, y) curve of the water model: pump head, efficiency, tank volume, valve ... curves.</summary>
public class Curve
{
    public virtual Guid UID { get; set; }
    public string ID { get; set; }
    public string Description { get; set; }
    public string Tag { get; set; }
    public WaterCurveType Type { get; set; } = WaterCurveType.PUMP;

    [Browsable(false)]
    public float[][] Values { get; set; }

    /// <summary>For a surge pump operation curve, what each point of Values sets: a speed ratio (0) or a trip (1).</summary>
    [Browsable(false)]
    public int[] Trips { get; set; }

    /// <summary>The points as text, e.g. "(0, 100), (50, 80)".</summary>
    [JsonIgnore]
    public string CurveData => Values == null ? "" : string.Join(", ", Values.Select(p => "(" + p[0] + ", " + p[1] + ")"));

    public void AddPoint(float rX, float rY)
    {
        float[] pPoint = { rX, rY };
        Values = Values == null ? new[] { pPoint } : Values.Concat(new[] { pPoint }).ToArray();
    }

    /// <summary>Orders the points by X; points of equal X keep their order.</summary>
    public void SortPoints()
    {
        if (Values == null || Values.Length == 0) return;
        Values = Values.OrderBy(p => p[0]).ToArray();
    }

    public override string ToString()
    {
        return ID;
    }
}
