/*
 * Wraps a raw window handle so it can serve as a WinForms IWin32Window.
 */
using System;

namespace CyneTra.AssetModule
{
    public class Win32Window : System.Windows.Forms.IWin32Window
    {
        public nint Handle { get; private set; }

        public Win32Window(nint handle) => Handle = handle;
    }
}
