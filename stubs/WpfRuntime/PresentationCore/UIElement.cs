// Plain stand-in for the host's WPF runtime under Mono: the base type name of the elements that the
// add-in's views hold, so their classes load; no element is ever made here.
namespace System.Windows;

public class UIElement
{
    public UIElement() => throw new NotSupportedException("WPF does not run here.");
}
