/*
 * Wraps a raw window handle in the WinForms IWin32Window interface, so it can serve where WinForms
 * expects one, such as a dialog owner.
 */
using System;

namespace CyneTra.AssetModule
{
   public  class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public WindowWrapper(nint handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
        private readonly IntPtr _hwnd;
    }
}
