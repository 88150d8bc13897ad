// Plain stand-in for the host's WPF runtime under Mono: the base type name of the controls (see Controls.cs).
namespace System.Windows;

public class FrameworkElement : UIElement { }
