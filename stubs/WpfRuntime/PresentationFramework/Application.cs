// Plain stand-in for the host's WPF runtime under Mono: as in WPF, the application the host makes is the
// current one, bound to the dispatcher of the thread that made it; it has no main window.
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        public Application() => Current = this;

        public static Application? Current { get; private set; }
        public Window? MainWindow { get; set; }
    }

    public class Window : Controls.ContentControl { }
}

namespace System.Windows.Interop
{
    public sealed class WindowInteropHelper
    {
        public WindowInteropHelper(Window? window) { }
        // No WPF window is ever made here, so there is no native handle: dialogs get no owner.
        public IntPtr Handle => IntPtr.Zero;
    }
}
