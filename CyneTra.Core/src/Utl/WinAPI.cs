using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CyneTra.Core.Utl;

/// <summary>
/// Native calls: loading the engine libraries (LoadLibrary on Windows, dlopen elsewhere, as under
/// Mono on Linux) and enabling windows and text limits (user32 on Windows, the WinForms control of
/// the handle elsewhere).
/// </summary>
public static class WinAPI
{
    private const int RTLD_NOW = 2, RTLD_GLOBAL = 0x100;

    private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

    [DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr WinLoadLibrary(string lpFileName);

    [DllImport("kernel32", EntryPoint = "FreeLibrary", SetLastError = true)]
    private static extern bool WinFreeLibrary(IntPtr hModule);

    [DllImport("libdl.so.2", EntryPoint = "dlopen")]
    private static extern IntPtr dlopen(string sFile, int nFlags);

    [DllImport("libdl.so.2", EntryPoint = "dlclose")]
    private static extern int dlclose(IntPtr hModule);

    [DllImport("user32", EntryPoint = "EnableWindow")]
    private static extern bool WinEnableWindow(IntPtr hWnd, bool bEnable);

    [DllImport("user32", EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int nMsg, IntPtr wParam, IntPtr lParam);

    /// <summary>Loads a native library by path; IntPtr.Zero when it can't be loaded.</summary>
    public static IntPtr LoadLibrary(string sPath)
    {
        if (IsWindows) return WinLoadLibrary(sPath);
        return dlopen(sPath?.Replace('\\', '/'), RTLD_NOW | RTLD_GLOBAL);
    }

    public static bool FreeLibrary(IntPtr hModule)
    {
        if (hModule == IntPtr.Zero) return false;
        return IsWindows ? WinFreeLibrary(hModule) : dlclose(hModule) == 0;
    }

    public static bool EnableWindow(IntPtr hWnd, bool bEnable)
    {
        if (IsWindows) return WinEnableWindow(hWnd, bEnable);
        Control pControl = Control.FromHandle(hWnd);
        if (pControl == null) return false;
        pControl.Enabled = bEnable;
        return true;
    }

    /// <summary>Sets how many characters a text box takes (EM_LIMITTEXT).</summary>
    public static void SetControlTextLimit(IntPtr hWnd, int nLimit)
    {
        if (IsWindows) SendMessage(hWnd, 0x00C5, (IntPtr)nLimit, IntPtr.Zero);
        else if (Control.FromHandle(hWnd) is TextBoxBase pText) pText.MaxLength = nLimit;
    }
}
