// Plain stand-in for the host's WPF runtime under Mono: the layout values and the size and value change
// events that the add-in's views name (enums with WPF's values), so their classes load; no view is
// made here.
namespace System.Windows;

public enum HorizontalAlignment
{
    Stretch = 3,
}

public enum VerticalAlignment
{
    Stretch = 3,
}

public enum GridUnitType
{
    Star = 2,
}

public struct GridLength { }

public struct Thickness { }

public class SizeChangedEventArgs : RoutedEventArgs { }

public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs { }

public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);
