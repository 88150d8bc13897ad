// Plain stand-in for the host's WPF runtime under Mono: the routed-event, visibility, font weight and
// clipboard type names that the add-in's views name, so their classes load; no view is made here.
namespace System.Windows;

public sealed class RoutedEvent { }

public class RoutedEventArgs : EventArgs { }

public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

public enum Visibility
{
    Visible = 0,
    Hidden = 1,
    Collapsed = 2,
}

public struct FontWeight { }

public static class FontWeights { }

public static class Clipboard { }
