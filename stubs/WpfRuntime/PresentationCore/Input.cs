// Plain stand-in for the host's WPF runtime under Mono: the mouse and key input types that the host
// stand-in's map tool events and the add-in's views name (enums with WPF's values), so their classes
// and members load. The routed events themselves come from WPF views, which are not made here.
namespace System.Windows
{
    public interface IInputElement { }
}

namespace System.Windows.Input
{
    public enum MouseButton
    {
        Left = 0,
    }

    public enum MouseButtonState
    {
        Pressed = 1,
    }

    public class MouseEventArgs : RoutedEventArgs { }

    public class MouseButtonEventArgs : MouseEventArgs { }

    public class KeyEventArgs : RoutedEventArgs { }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}
