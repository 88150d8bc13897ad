using System;
using System.Reflection;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Scripts;

/// <summary>
/// The display DPI of a control and its DPI-change events, read where the WinForms runtime has
/// them (.NET Framework 4.7 and later); a runtime without per-monitor DPI (Mono) reports 96 and
/// raises no change.
/// </summary>
internal static class ScriptDpi
{
    private static readonly PropertyInfo? DeviceDpi = typeof(Control).GetProperty("DeviceDpi");

    internal static int Of(Control control) => DeviceDpi?.GetValue(control) is int dpi ? dpi : 96;

    internal static void Subscribe(Control control, string dpiEvent, EventHandler handler) =>
        control.GetType().GetEvent(dpiEvent)?.AddEventHandler(control, handler);

    internal static void Unsubscribe(Control control, string dpiEvent, EventHandler handler) =>
        control.GetType().GetEvent(dpiEvent)?.RemoveEventHandler(control, handler);
}
