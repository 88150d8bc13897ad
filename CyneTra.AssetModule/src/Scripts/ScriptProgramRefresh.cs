using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

/// <summary>
/// Tells every open script tree that a program of a project changed outside it (an import, an
/// agent's structural change), so each tree bound to that project refreshes on its own thread.
/// </summary>
internal static class ScriptProgramRefresh
{
    private sealed record Entry(Control Owner, Func<ScriptProjectContext?> CaptureContext, Action<string?> Refresh);
    private static readonly object Gate = new();
    private static readonly List<Entry> Entries = new();

    internal static IDisposable Register(Control owner, Func<ScriptProjectContext?> captureContext, Action<string?> refresh)
    {
        var entry = new Entry(owner, captureContext, refresh);
        lock (Gate) Entries.Add(entry);
        return new Registration(entry);
    }

    /// <summary>Refreshes the trees whose current project matches the context; scriptId is selected when given.</summary>
    internal static void NotifyChanged(ScriptProjectContext context, string? scriptId)
    {
        Entry[] entries;
        lock (Gate) entries = Entries.ToArray();
        foreach (var entry in entries)
        {
            if (entry.Owner.IsDisposed) continue;
            void refresh() { if (!entry.Owner.IsDisposed && context.Matches(entry.CaptureContext())) entry.Refresh(scriptId); }
            if (entry.Owner.InvokeRequired)
            {
                try { entry.Owner.BeginInvoke((Action)refresh); }
                catch (InvalidOperationException) { } // The tree's handle is gone; nothing to refresh.
            }
            else refresh();
        }
    }

    private sealed class Registration(Entry entry) : IDisposable
    {
        public void Dispose() { lock (Gate) Entries.Remove(entry); }
    }
}
