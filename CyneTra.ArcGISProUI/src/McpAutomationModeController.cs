/*
 * Changes the automation mode shared by MCP and Python scripting. The choice is saved, then the
 * application host and MCP server are shut down, and the server is restarted only if it needed a
 * stop beforehand. An integer flag swapped atomically allows only one selection at a time, and
 * CanSelect also blocks selection while the host or server is transitioning. Full access needs
 * explicit confirmation, and choosing the current mode is only reported. Every path after the save
 * refreshes the button caption.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.ArcGISProUI.Mcp;
using CyneTra.Mcp.Server;
using ArcGIS.Desktop.Core;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Persists the shared AquaTwin automation mode and restarts the current MCP server generation when
    /// necessary.
    /// </summary>
    internal static class McpAutomationModeController
    {
        /// <summary>
        /// 0 means idle and 1 means a selection is in progress. It is an int so that Interlocked
        /// can swap it.
        /// </summary>
        private static int _isSelecting;

        /// <summary>
        /// Volatile.Read sees the latest value another thread wrote, without taking a lock.
        /// </summary>
        internal static bool IsSelecting => Volatile.Read(ref _isSelecting) != 0;

        internal static bool CanSelect =>
            !IsSelecting &&
            !MainModule.IsApplicationHostTransitioning &&
            !ArcGisAquaTwinMcpService.Instance.IsTransitioning;

        public static async Task SelectAsync(AquaTwinAPI.ApiSurface.Capabilities.Configuration.AiAutomationMode mode)
        {
            // CompareExchange sets the flag to 1 only if it was 0. A call made while another is
            // running returns at once, with no message.
            if (Interlocked.CompareExchange(ref _isSelecting, 1, 0) != 0)
                return;

            try
            {
                await SelectCoreAsync(mode);
            }
            finally
            {
                // The finally block resets the flag even when SelectCoreAsync throws, so a failed
                // selection does not block later ones.
                Interlocked.Exchange(ref _isSelecting, 0);
            }
        }

        private static async Task SelectCoreAsync(AquaTwinAPI.ApiSurface.Capabilities.Configuration.AiAutomationMode mode)
        {
            if (MainModule.IsApplicationHostTransitioning ||
                ArcGisAquaTwinMcpService.Instance.IsTransitioning)
            {
                ServiceModule.ShowMsg(
                    "Wait for the project or application transition before changing automation mode.",
                    MessageCategory.Warning);
                return;
            }
            // The transition attempt is captured before any prompt or shutdown. It is checked
            // again through TryRecoverHostTransition after the shutdown.
            HostTransitionState.Attempt attempt = MainModule.CaptureHostTransition();
            AquaTwinAPI.ApiSurface.Capabilities.Configuration.AiAutomationMode current = ArcGisMcpAutomationModeSettings.Current;
            // Choosing the current mode returns before anything is saved or restarted.
            if (mode == current)
            {
                ServiceModule.ShowMsg(
                    "MCP and Python Scripting automation mode is already " + ArcGisMcpAutomationModeSettings.DisplayName(mode) + ".",
                    MessageCategory.Normal);
                return;
            }

            // Only FullAccess asks for confirmation; any other mode goes ahead directly.
            if (mode == AquaTwinAPI.ApiSurface.Capabilities.Configuration.AiAutomationMode.FullAccess)
            {
                MessageBoxResult response = MessageBox.Show(
                    "Full access lets MCP and Python Scripting make AquaTwin API changes without asking for approval each time. Continue?",
                    "AquaTwin MCP and Python Scripting Full Access",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (response != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            string saveError;
            // If the save fails, nothing is shut down and the error text from TrySave is shown.
            if (!ArcGisMcpAutomationModeSettings.TrySave(mode, out saveError))
            {
                ServiceModule.ShowMsg(
                    "MCP and Python Scripting automation mode failed to save: " + saveError,
                    MessageCategory.Error);
                return;
            }

            ArcGisAquaTwinMcpService service = ArcGisAquaTwinMcpService.Instance;
            // Captured before the stop, so the restart decision uses the server's state at the
            // moment of the change.
            bool restartHttp = service.RequiresStop;
            try
            {
                using CancellationTokenSource deadline = new CancellationTokenSource(
                    System.TimeSpan.FromSeconds(45));
                // Host shutdown starts first and runs alongside the server stop. The 45-second
                // deadline cancels the stop and the wait on shutdown, but not the shutdown itself,
                // which gets no token.
                Task shutdown = ArcGisAquaTwinApplicationComposition.Host.ShutdownAsync();
                ArcGisMcpStopResult stopResult = await service.StopAsync(deadline.Token);
                // If the deadline expires, WaitAsync throws and the catch reports that the
                // previous host could not be released. The mode stays saved.
                await shutdown.WaitAsync(deadline.Token);
                // If the captured transition cannot be recovered, the method returns after a
                // caption refresh and shows no message. The mode stays saved and the server is
                // left stopped.
                if (!MainModule.TryRecoverHostTransition(attempt))
                {
                    McpServerButtonText.ApplyRuntimeCaptions();
                    return;
                }
                // A failed resume throws into the catch below.
                if (!ArcGisAquaTwinApplicationComposition.Host.TryResume())
                    throw new System.InvalidOperationException("The previous application host still owns active work.");

                // A server that did not require a stop is not started here; only the saved mode is
                // reported.
                if (!restartHttp)
                {
                    McpServerButtonText.ApplyRuntimeCaptions();
                    ServiceModule.ShowMsg(
                        "MCP and Python Scripting automation mode set to " + ArcGisMcpAutomationModeSettings.DisplayName(mode) + ".",
                        MessageCategory.Normal);
                    return;
                }

                McpServerStartResult startResult = await service.TryStartAsync();
                McpServerButtonText.ApplyRuntimeCaptions();

                // A failed restart still leaves the mode saved. When ErrorMessage is null, a fixed
                // fallback text is shown instead.
                if (!startResult.IsSuccess)
                {
                    ServiceModule.ShowMsg(
                        "MCP and Python Scripting automation mode was saved as " + ArcGisMcpAutomationModeSettings.DisplayName(mode) +
                        ", but the server failed to restart: " + (startResult.ErrorMessage ?? "Unknown start failure."),
                        MessageCategory.Error);
                    return;
                }

                // Example: a clean stop gives an empty suffix and a Normal message. An unclean
                // stop appends the stop warning and raises the category to Warning.
                string warning = stopResult.IsClean
                    ? string.Empty
                    : " The previous MCP generation required recovery: " + stopResult.Warning;
                ServiceModule.ShowMsg(
                    "MCP and Python Scripting automation mode set to " + ArcGisMcpAutomationModeSettings.DisplayName(mode) +
                    ". MCP server restarted." + warning,
                    stopResult.IsClean ? MessageCategory.Normal : MessageCategory.Warning);
            }
            catch (System.Exception exception)
            {
                McpServerButtonText.ApplyRuntimeCaptions();
                ServiceModule.ShowMsg(
                    "MCP and Python Scripting automation mode was saved as " +
                    ArcGisMcpAutomationModeSettings.DisplayName(mode) +
                    ", but the previous application host could not be released: " + exception.Message,
                    MessageCategory.Error);
            }
        }
    }
}
