/*
 * Opens a script item's location in the Windows shell: a folder opens in File Explorer through
 * shell execution, and a file opens its containing folder with the file selected. Open first asks
 * ScriptLibrary for the target; a failed lookup and the listed Win32, I/O, access, state or COM
 * exceptions go to the caller's showError callback instead of propagating. A supplied launch
 * delegate replaces both shell paths.
 */
using CyneTra.Application.Scripts;
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace CyneTra.AssetModule.Scripts;
internal static partial class ScriptFileExplorer
{
    internal const string Command = "Open in File Explorer";

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHParseDisplayName(string name, nint bindContext,
        out nint item, uint attributes, out uint actualAttributes);

    [DllImport("shell32.dll")]
    private static extern int SHOpenFolderAndSelectItems(nint folder, uint count,
        nint children, uint flags);

    internal static void Open(ScriptLibrary library, ScriptProjectContext context,
        string id, string relativePath, Action<string> showError, Action<ScriptExplorerTarget>? launch = null)
    {
        var target = library.GetExplorerTarget(context, id, relativePath);
        if (!target.Succeeded) { showError(target.Message); return; }
        try
        {
            if (launch != null) launch(target.Value);
            else if (target.Value.IsFolder) Process.Start(new ProcessStartInfo
            {
                FileName = target.Value.Path,
                UseShellExecute = true
            })?.Dispose();
            else RevealFile(target.Value.Path);
        }
        catch (Exception e) when (e is Win32Exception or IOException or UnauthorizedAccessException
            or InvalidOperationException or COMException)
        { showError("Unable to open script location: " + e.Message); }
    }

    /// <summary>
    /// Opens the file's folder in the system file browser with the file selected. A shell failure
    /// is raised as a COMException, which Open reports.
    /// </summary>
    private static void RevealFile(string path)
    {
        // Converts the path into a shell item ID list allocated with the COM task allocator; a
        // failure throws before the try block, so nothing is freed.
        int hr = SHParseDisplayName(path, 0, out nint item, 0, out _);
        if (hr < 0) Marshal.ThrowExceptionForHR(hr);
        try
        {
            // With a count of zero, the full item list passed as the folder is itself the item
            // selected in its parent window.
            hr = SHOpenFolderAndSelectItems(item, 0, 0, 0);
            if (hr < 0) Marshal.ThrowExceptionForHR(hr);
        }
        finally { Marshal.FreeCoTaskMem(item); }
    }
}
