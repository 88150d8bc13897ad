/*
 * A single ribbon button starts or stops the local MCP server, and a helper class builds its
 * caption and tooltip from the server's lifecycle state, the auto start flag in the asset settings
 * and the automation mode. A click is ignored while the server or the application host is
 * transitioning. If the server requires a stop it is stopped; otherwise the license for the
 * network type is checked, the shared application host is resumed, and the server is started. When
 * resuming fails, the host is shut down and resume is retried once. OnUpdate refreshes the text
 * and enables the button only when no transition is running and either a stop is pending or asset
 * settings are loaded.
 */
using CyneTra.ArcGISProUI.Mcp;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Mcp.Server;
using ArcGIS.Desktop.Framework;
using System.Threading;

namespace CyneTra.ArcGISProUI
{
    internal class ButtonsMcpServerToggle : ArcGIS.Desktop.Framework.Contracts.Button
    {
        public ButtonsMcpServerToggle()
        {
            // The initial text comes from the current service state, so the button is labelled
            // correctly before the first OnUpdate.
            Caption = McpServerButtonText.ForCurrentToggleCaption();
            Tooltip = McpServerButtonText.ForCurrentTooltip();
        }

        protected override async void OnClick()
        {
            ArcGisAquaTwinMcpService service = ArcGisAquaTwinMcpService.Instance;
            // A second click while a start or stop is still in progress, or while the host is
            // changing state, does nothing.
            if (service.IsTransitioning || MainModule.IsApplicationHostTransitioning)
                return;

            // The stop path comes before the license checks, so a running or faulted server can be
            // stopped without any license check.
            if (service.RequiresStop)
            {
                try
                {
                    ArcGisMcpStopResult stopResult = await service.StopAsync();
                    McpServerButtonText.ApplyRuntimeCaptions();
                    // A stop that is not clean still counts as stopped; its warning text is shown
                    // as a Warning-category message.
                    ServiceModule.ShowMsg(stopResult.IsClean
                        ? "MCP server stopped."
                        : "MCP server stopped after recovering from a lifecycle fault: " + stopResult.Warning,
                        stopResult.IsClean ? MessageCategory.Normal : MessageCategory.Warning);
                }
                catch (System.Exception exception)
                {
                    // Captions are refreshed on failure too, so the button shows whatever state
                    // the service was left in.
                    McpServerButtonText.ApplyRuntimeCaptions();
                    ServiceModule.ShowMsg(
                        "MCP server could not release its active generation: " + exception.Message,
                        MessageCategory.Error);
                }
                return;
            }

            // When IsWater is true, a water or asset license is accepted; otherwise a sewer or
            // asset license is. Either one of the pair is enough.
            if (CyneTra.AssetModule.AssetModule.IsWater())
            {
                if (!CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible() &&
                    !CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible())
                {
                    ServiceModule.ShowMsg(
                        "This function requires an AquaTwin Asset or AquaTwin Water license.",
                        MessageCategory.Normal);
                    return;
                }
            }
            else
            {
                if (!CyneTra.AssetModule.AssetModule.IsSewerLicenseEligible() &&
                    !CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible())
                {
                    ServiceModule.ShowMsg(
                        "This function requires an AquaTwin Asset or AquaTwin Sewer license.",
                        MessageCategory.Normal);
                    return;
                }
            }

            try
            {
                // The captured transition must be recoverable before anything starts. If it is
                // not, the throw lands in the catch below and is shown as a start failure.
                HostTransitionState.Attempt attempt = MainModule.CaptureHostTransition();
                if (!MainModule.TryRecoverHostTransition(attempt))
                    throw new System.InvalidOperationException("The application close attempt has not been canceled.");
                SharedApplicationHost<ArcGisAquaTwinApplicationComposition> host =
                    ArcGisAquaTwinApplicationComposition.Host;
                // If TryResume fails, the host is shut down under a 45-second deadline, then
                // recovery and resume are tried once more; a second failure throws.
                if (!host.TryResume())
                {
                    using CancellationTokenSource deadline = new CancellationTokenSource(
                        System.TimeSpan.FromSeconds(45));
                    await host.ShutdownAsync(deadline.Token);
                    if (!MainModule.TryRecoverHostTransition() || !host.TryResume())
                        throw new System.InvalidOperationException("The application host is still transitioning.");
                }
                McpServerStartResult result = await service.TryStartAsync();
                McpServerButtonText.ApplyRuntimeCaptions();
                // TryStartAsync reports failure through its result rather than by throwing. The
                // message text comes from ArcGisMcpServerMessageText, and the category is Error
                // when IsSuccess is false.
                ServiceModule.ShowMsg(
                    ArcGisMcpServerMessageText.ForStartResult(result),
                    result.IsSuccess ? MessageCategory.Normal : MessageCategory.Error);
            }
            catch (System.Exception exception)
            {
                McpServerButtonText.ApplyRuntimeCaptions();
                ServiceModule.ShowMsg(
                    "MCP server failed to start: " + exception.Message,
                    MessageCategory.Error);
            }
        }

        protected override void OnUpdate()
        {
            // The framework calls OnUpdate repeatedly to refresh ribbon state, so this method
            // reads only current state and starts no work.
            Caption = McpServerButtonText.ForCurrentToggleCaption();
            Tooltip = McpServerButtonText.ForCurrentTooltip();
            McpServerButtonText.ApplyRuntimeCaptions();

            ArcGisAquaTwinMcpService service = ArcGisAquaTwinMcpService.Instance;
            // Example: a stopped server with no asset settings gives a disabled button. A server
            // that requires stop stays clickable even with no settings, as long as no transition
            // is running.
            Enabled = !MainModule.IsApplicationHostTransitioning &&
                      !service.IsTransitioning &&
                      (service.RequiresStop ||
                       AssetService.GetInstance()?.AssetRegInfo != null);
        }
    }

    /// <summary>
    /// Builds the MCP toggle's caption and tooltip text, and pushes the caption onto the ribbon
    /// control registered under the toggle's ID.
    /// </summary>
    internal static class McpServerButtonText
    {
        /// <summary>
        /// Must match the ID the toggle button is registered under. If no wrapper comes back for
        /// it, the caption push is skipped.
        /// </summary>
        private const string ToggleButtonId = "CyneTra_ArcGISProUI_ButtonsMcpServerToggle";

        /// <summary>
        /// Caption shown on the MCP start/stop tool from the server lifecycle state.
        /// </summary>
        public static string ForToggleCaption(AquaTwinMcpServerState state, bool autoStart)
        {
            // Any state not listed, such as Stopped or Disposed, maps to the start caption.
            string baseCaption = state switch
            {
                AquaTwinMcpServerState.Running => "Stop MCP Server",
                AquaTwinMcpServerState.Starting => "Starting MCP Server",
                AquaTwinMcpServerState.Stopping => "Stopping MCP Server",
                AquaTwinMcpServerState.Faulted => "Clean Up MCP Server",
                _ => "Start MCP Server"
            };

            // Example: Running with auto start on gives "Stop MCP Server (Auto Launch)".
            return autoStart ? baseCaption + " (Auto Launch)" : baseCaption;
        }

        /// <summary>
        /// Text for an auto start menu item; it names the action a click would take, not the
        /// current setting.
        /// </summary>
        public static string ForAutoStartCaption(bool autoStart)
        {
            return autoStart
                ? "Turn off auto start on launch"
                : "Turn on auto start on launch";
        }

        public static string ForCurrentToggleCaption()
        {
            ArcGisAquaTwinMcpService service = ArcGisAquaTwinMcpService.Instance;
            return ForToggleCaption(EffectiveToggleState(service), IsAutoStartEnabled());
        }

        public static string ForCurrentTooltip()
        {
            ArcGisAquaTwinMcpService service = ArcGisAquaTwinMcpService.Instance;
            AquaTwinAPI.ApiSurface.Capabilities.Configuration.AiAutomationMode mode =
                service.ActiveAutomationMode ?? ArcGisMcpAutomationModeSettings.Current;
            string modeLabel = service.ActiveAutomationMode.HasValue ? "Active" : "Selected";

            return "Start or stop the local AquaTwin MCP server. " +
                   modeLabel + " automation mode: " + ArcGisMcpAutomationModeSettings.DisplayName(mode) + ".";
        }

        public static bool IsAutoStartEnabled()
        {
            // The Agent flag in the asset settings is what this reads as auto start; a missing
            // service or settings object counts as off.
            return AssetService.GetInstance()?.AssetRegInfo?.Agent == true;
        }

        public static void ApplyRuntimeCaptions()
        {
            bool autoStart = IsAutoStartEnabled();
            ArcGisAquaTwinMcpService service = ArcGisAquaTwinMcpService.Instance;
            AquaTwinMcpServerState effectiveState = EffectiveToggleState(service);

            // Setting Caption on the wrapper changes the ribbon control directly, so the text
            // updates without waiting for the button's next OnUpdate.
            IPlugInWrapper toggleButton = FrameworkApplication.GetPlugInWrapper(ToggleButtonId, true);
            if (toggleButton != null)
            {
                toggleButton.Caption = ForToggleCaption(effectiveState, autoStart);
            }
        }

        /// <summary>
        /// When a generation is faulted but the facade has not cleared yet, full disposal is pending.
        /// </summary>
        private static AquaTwinMcpServerState EffectiveToggleState(ArcGisAquaTwinMcpService service)
        {
            // Example: State Stopped with RequiresStop true returns Faulted, which gives the Clean
            // Up caption. Running with RequiresStop true is returned unchanged.
            AquaTwinMcpServerState state = service.State;
            bool requiresStop = service.RequiresStop;
            return requiresStop &&
                   (state == AquaTwinMcpServerState.Stopped || state == AquaTwinMcpServerState.Disposed)
                ? AquaTwinMcpServerState.Faulted
                : state;
        }
    }
}
