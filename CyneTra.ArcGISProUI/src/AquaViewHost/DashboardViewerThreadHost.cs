/*
 * Runs a dashboard viewer form on a dedicated background STA thread with its own message loop. The
 * caller blocks for up to 15 seconds until a TaskCompletionSource yields the form or its
 * construction error.
 */
#nullable enable

using System;
using System.Diagnostics;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    internal static class DashboardViewerThreadHost
    {
        private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(15);

        internal static frmDashboardViewer Launch(string projectPath, string projectType, bool mapDisplayAutomationOwned = false,
            string? initialDashboardId = null)
        {
            var started = new TaskCompletionSource<frmDashboardViewer>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new System.Threading.Thread(() =>
            {
                frmDashboardViewer? form = null;
                try
                {
                    form = new frmDashboardViewer(projectPath, projectType, mapDisplayAutomationOwned, initialDashboardId);
                    // Reading Handle creates the window here, binding the form to this thread
                    // before it is handed out.
                    _ = form.Handle;
                    // Fails only after a caller timeout; the form is then never run, and the
                    // finally block disposes it.
                    if (!started.TrySetResult(form)) return;
                    System.Windows.Forms.Application.Run(form);
                }
                catch (Exception ex)
                {
                    if (!started.TrySetException(ex)) Debug.WriteLine($"[AquaView Dashboard] Viewer UI stopped: {ex}");
                }
                finally { if (form != null && !form.IsDisposed) { form.Close(); form.Dispose(); } }
            })
            { IsBackground = true, Name = "AquaView Dashboard UI" };
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();

            // A UI thread that exits without constructing the form must satisfy the caller's
            // timeout.
            if (!started.Task.Wait(StartupTimeout))
                if (started.TrySetCanceled())
                    throw new TimeoutException("AquaView dashboard UI did not start within 15 seconds.");
            // Rethrows the thread's own exception rather than an AggregateException; if the
            // timeout lost the race to TrySetResult, the form is returned.
            return started.Task.GetAwaiter().GetResult();
        }
    }
}
