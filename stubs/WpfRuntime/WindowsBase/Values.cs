// Plain stand-in for the host's WPF runtime under Mono: the geometry values that the add-in and the host
// stand-in pass around (screen points, sizes, rectangles), with the members they use.
namespace System.Windows;

public struct Point
{
    public Point(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }

    public double Y { get; }
}

public struct Vector { }

public struct Size
{
    public Size(double width, double height)
    {
        Width = width;
        Height = height;
    }

    public double Width { get; }

    public double Height { get; }
}

public struct Rect
{
    /// <summary>The smallest rectangle holding both points.</summary>
    public Rect(Point point1, Point point2)
    {
        Left = Math.Min(point1.X, point2.X);
        Top = Math.Min(point1.Y, point2.Y);
        Width = Math.Abs(point2.X - point1.X);
        Height = Math.Abs(point2.Y - point1.Y);
    }

    public double Left { get; private set; }

    public double Top { get; private set; }

    public double Width { get; private set; }

    public double Height { get; private set; }

    public double Right => Left + Width;

    public double Bottom => Top + Height;

    public bool Contains(Point point) => point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;

    /// <summary>Grows the rectangle by width on the left and right and by height on the top and bottom.</summary>
    public void Inflate(double width, double height)
    {
        Left -= width;
        Top -= height;
        Width = Math.Max(0, Width + 2 * width);
        Height = Math.Max(0, Height + 2 * height);
    }
}
