/*
 * Serves the embedded web assets to a WebView2 control by intercepting requests to the app origin
 * and answering them from assembly resources. The constructor builds the resource map and throws
 * at once if a required asset is missing. Attach uses webView.CoreWebView2, so it must be called
 * only after that core has been created. BuildAppUri gives the start URL, and every response,
 * found or not, carries no-cache headers.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace CyneTra.AquaView.WebHost;

public sealed class EmbeddedWebViewAssetHost
{
    /// <summary>
    /// Header lines are joined with CRLF, the form CreateWebResourceResponse takes for its header
    /// string.
    /// </summary>
    private const string CacheControlHeaders = "Cache-Control: no-store, no-cache, must-revalidate\r\nPragma: no-cache\r\nExpires: 0";

    private readonly System.Reflection.Assembly _assembly;
    private readonly string _appVersionToken;
    private readonly IReadOnlyDictionary<string, string> _resourceMap;

    public EmbeddedWebViewAssetHost(System.Reflection.Assembly assembly)
    {
        _assembly = assembly;
        // ModuleVersionId changes with each build, and "N" formats it as 32 hex digits without
        // hyphens; NormalizeRequestPath strips this query, so it never affects lookup.
        _appVersionToken = assembly.ManifestModule.ModuleVersionId.ToString("N");
        _resourceMap = EmbeddedWebAssetManifest.BuildResourceMap(assembly);
        EmbeddedWebAssetManifest.EnsureRequiredPathsPresent(_resourceMap);
    }

    public void Attach(WebView2 webView)
    {
        // Only URLs under the app origin are intercepted, in every resource context; other URLs go
        // to the network as usual.
        webView.CoreWebView2.AddWebResourceRequestedFilter(
            EmbeddedWebAssetManifest.AppOrigin + "/*",
            CoreWebView2WebResourceContext.All);
        webView.CoreWebView2.WebResourceRequested += HandleWebResourceRequested;
    }

    public Uri BuildAppUri()
    {
        return new Uri(EmbeddedWebAssetManifest.AppOrigin + "/index.html?v=" + _appVersionToken);
    }

    private void HandleWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        // The sender is the CoreWebView2 that raised the event; its Environment creates the
        // response.
        var coreWebView2 = (CoreWebView2)sender!;
        var normalizedPath = EmbeddedWebAssetManifest.NormalizeRequestPath(e.Request.Uri);
        // Paths not in the map get a 404 with an empty body, not an exception.
        if (!_resourceMap.TryGetValue(normalizedPath, out var resourceName))
        {
            e.Response = coreWebView2.Environment.CreateWebResourceResponse(
                Stream.Null,
                404,
                "Not Found",
                BuildNotFoundHeaders());
            return;
        }

        // A name found in the map can still give a null stream, which is answered with the same
        // 404.
        var stream = _assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            e.Response = coreWebView2.Environment.CreateWebResourceResponse(
                Stream.Null,
                404,
                "Not Found",
                BuildNotFoundHeaders());
            return;
        }

        // The stream is passed to WebView2 and not disposed here.
        e.Response = coreWebView2.Environment.CreateWebResourceResponse(
            stream,
            200,
            "OK",
            BuildSuccessHeaders(normalizedPath));
    }

    private static string BuildNotFoundHeaders()
    {
        return "Content-Type: text/plain\r\n" + CacheControlHeaders;
    }

    private static string BuildSuccessHeaders(string path)
    {
        // The path is normalized again inside GetContentType, which leaves an already normalized
        // path unchanged.
        return "Content-Type: " + EmbeddedWebAssetManifest.GetContentType(path) + "\r\n" + CacheControlHeaders;
    }
}
