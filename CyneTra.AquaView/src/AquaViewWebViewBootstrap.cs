using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace CyneTra.AquaView;

/// <summary>
/// HostContext names the host ("standalone") the page is told before its scripts run.
/// </summary>
internal sealed record AquaViewWebViewBootstrapOptions(
    WebView2 WebView,
    string HostContext,
    string UserDataFolder);

internal sealed record AquaViewWebViewBootstrapResult(Uri AppUri);

/// <summary>
/// Creates the WebView2 environment in the user data folder, attaches the embedded page assets of
/// this program and returns the page address. Fails when the WebView2 runtime is not installed.
/// </summary>
internal static class AquaViewWebViewBootstrap
{
    public static async Task<AquaViewWebViewBootstrapResult> InitializeAsync(AquaViewWebViewBootstrapOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        var assetHost = new EmbeddedWebViewAssetHost(typeof(AquaViewWebViewBootstrap).Assembly);
        Directory.CreateDirectory(options.UserDataFolder);
        var environment = await CoreWebView2Environment.CreateAsync(null, options.UserDataFolder);
        await options.WebView.EnsureCoreWebView2Async(environment);
        await options.WebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(
            "window.__AquaViewHostContext = " + System.Text.Json.JsonSerializer.Serialize(options.HostContext) + ";");
        assetHost.Attach(options.WebView);
        return new AquaViewWebViewBootstrapResult(assetHost.BuildAppUri());
    }
}

internal static class StandaloneWebViewBootstrap
{
    /// <summary>
    /// Per-user WebView2 profile folder beside the standalone log (LocalApplicationData\AquaTwin).
    /// </summary>
    public static string GetUserDataFolder()
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AquaTwin", "AquaView", "WebView2");
}
