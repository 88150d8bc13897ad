//Core.Common.TSPoint.cs
using System.Text.Json.Serialization;

namespace CyneTra.Core.Common;

public class TSPoint
{
    public double X { get; set; }

    public double Y { get; set; }

    public double Y2 { get; set; }

    /// <summary>
    /// ID and Sec carry the System.Text.Json ignore attribute, so only X, Y and Y2 are serialized.
    /// </summary>
    [JsonIgnore]
    public string ID { get; set; }

    [JsonIgnore]
    public long Sec { get; set; }

    public TSPoint()
    {
    }

    /// <summary>
    /// Leaves Y2 and Sec at zero; the three-argument form below sets Sec but still not Y2.
    /// </summary>
    public TSPoint(double rX, double rY)
    {
        X = rX;
        Y = rY;
    }

    public TSPoint(double rX, double rY, long nSec)
    {
        X = rX;
        Y = rY;
        Sec = nSec;
    }
}
