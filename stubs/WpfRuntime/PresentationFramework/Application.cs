// Plain stand-in for the host's WPF runtime under Mono: no WPF application runs here, so there is no
// current application and no main window.
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        public static Application? Current => null;
        public Window? MainWindow { get; set; }
    }

    public class Window : Controls.ContentControl { }
}

namespace System.Windows.Interop
{
    public sealed class WindowInteropHelper
    {
        public WindowInteropHelper(Window window) => throw new NotSupportedException("WPF does not run here.");
        public IntPtr Handle => throw new NotSupportedException("WPF does not run here.");
    }
}
