// Plain stand-in for the host's WPF runtime under Mono: the property-system type names that the add-in's
// classes name, so they load. There is no property system here: nothing is stored, frozen or notified.
using System.Windows.Threading;

namespace System.Windows;

public class DependencyObject : DispatcherObject { }

public abstract class Freezable : DependencyObject
{
    public bool CanFreeze => true;

    public void Freeze() { }
}

public struct DependencyPropertyChangedEventArgs { }

public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);
