using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The host has one UI thread, and the test that plays the user pumps it. Mono's WinForms context
/// posts every await it resumes to the thread that made the process's first control, and every
/// thread that makes a control takes that context, so an await could resume on a thread an earlier
/// test left unpumped. Here only a thread that drives dialogs has the context, and posts go to it.
/// </summary>
static class UiThread
{
    private static readonly FieldInfo? Target = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void NoContextByDefault() => WindowsFormsSynchronizationContext.AutoInstall = false;

    /// <summary>Makes this thread the UI thread until the result is disposed.</summary>
    public static IDisposable Own()
    {
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        // The host's WPF application, made on its UI thread as the host starts: its dispatcher posts there.
        if (System.Windows.Application.Current == null) new System.Windows.Application();
        if (Target != null && !(Target.GetValue(null) is Control current && !current.InvokeRequired && current.IsHandleCreated && !current.IsDisposed))
        {
            var control = new Control();
            control.CreateControl();
            Target.SetValue(null, control);
        }
        // A quit message left in this thread's queue (posted when a modal form closes after its loop
        // has ended) would end the next modal loop at once: pumping once here takes it.
        System.Windows.Forms.Application.DoEvents();
        return new Release(previous);
    }

    private sealed class Release : IDisposable
    {
        private readonly SynchronizationContext? _previous;
        public Release(SynchronizationContext? previous) => _previous = previous;
        public void Dispose() => SynchronizationContext.SetSynchronizationContext(_previous);
    }
}
