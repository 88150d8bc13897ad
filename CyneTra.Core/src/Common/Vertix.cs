/*
 * A 3D coordinate whose Z defaults to 0 when only X and Y are given.
 */
namespace CyneTra.Core.Common;

public class Vertix
{
    public double X { get; set; }

    public double Y { get; set; }

    public double Z { get; set; }

    public Vertix(double x, double y, double z = 0.0)
    {
        this.X = x;
        this.Y = y;
        this.Z = z;
    }
}
