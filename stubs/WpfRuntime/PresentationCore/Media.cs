// Plain stand-in for the host's WPF runtime under Mono: the media types that the add-in's classes
// and the host stand-in name. A Color holds its four channels (the host stand-in's ColorFactory
// reads them); brushes, collections, transforms and images are names only, as no view is drawn here.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static Color FromRgb(byte r, byte g, byte b) => FromArgb(255, r, g, b);
    }

    public static class Colors { }

    public static class Brushes { }

    public class ColorConverter { }

    public abstract class Brush { }

    public sealed class SolidColorBrush : Brush { }

    public abstract class ImageSource { }

    public sealed class DoubleCollection { }

    public sealed class Int32Collection { }

    public sealed class PointCollection { }

    public enum PenLineCap
    {
        Round = 2,
    }

    public enum PenLineJoin
    {
        Round = 2,
    }

    public abstract class Transform { }

    public sealed class RotateTransform : Transform { }

    public static class VisualTreeHelper { }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : ImageSource { }
}
