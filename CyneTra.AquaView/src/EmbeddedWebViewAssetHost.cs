/*
 * Serves the embedded web assets to a WebView2 control by intercepting requests to the app origin
 * and answering them from manifest resources. The constructor builds and validates the resource
 * map once. Attach registers the request filter and the handler, and BuildAppUri gives the address
 * to navigate to. Every response, whether found or not, carries headers that forbid caching.
 */
using System.Reflection;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace CyneTra.AquaView;

public sealed class EmbeddedWebViewAssetHost
{
    private const string CacheControlHeaders = "Cache-Control: no-store, no-cache, must-revalidate\r\nPragma: no-cache\r\nExpires: 0";

    private readonly Assembly _assembly;
    private readonly string _appVersionToken;
    private readonly IReadOnlyDictionary<string, string> _resourceMap;

    public EmbeddedWebViewAssetHost(Assembly assembly)
    {
        _assembly = assembly;
        // The module version id differs per build, so the ?v= token gives each build a distinct
        // start URL. NormalizeRequestPath drops the token again before lookup.
        _appVersionToken = assembly.ManifestModule.ModuleVersionId.ToString("N");
        _resourceMap = EmbeddedWebAssetManifest.BuildResourceMap(assembly);
        EmbeddedWebAssetManifest.EnsureRequiredPathsPresent(_resourceMap);
    }

    public void Attach(WebView2 webView)
    {
        // webView.CoreWebView2 is null until the control's initialization has finished, so Attach
        // must run after that.
        webView.CoreWebView2.AddWebResourceRequestedFilter(
            $"{EmbeddedWebAssetManifest.AppOrigin}/*",
            CoreWebView2WebResourceContext.All);
        webView.CoreWebView2.WebResourceRequested += HandleWebResourceRequested;
    }

    public Uri BuildAppUri()
    {
        var requestPath = $"{EmbeddedWebAssetManifest.AppOrigin}/index.html?v={_appVersionToken}";
        return new Uri(requestPath);
    }

    private void HandleWebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        // The sender is the CoreWebView2 that raised the event. Its Environment creates the
        // response objects.
        var coreWebView2 = (CoreWebView2)sender!;
        var requestPath = EmbeddedWebAssetManifest.NormalizeRequestPath(e.Request.Uri);

        if (!_resourceMap.TryGetValue(requestPath, out var resourceName))
        {
            e.Response = coreWebView2.Environment.CreateWebResourceResponse(
                Stream.Null,
                404,
                "Not Found",
                BuildNotFoundHeaders());
            return;
        }

        // The resource stream is passed to the response as it is and is not disposed here.
        var stream = _assembly.GetManifestResourceStream(resourceName);
        // A mapped name that yields no stream is answered the same way as an unmapped path.
        if (stream is null)
        {
            e.Response = coreWebView2.Environment.CreateWebResourceResponse(
                Stream.Null,
                404,
                "Not Found",
                BuildNotFoundHeaders());
            return;
        }

        e.Response = coreWebView2.Environment.CreateWebResourceResponse(
            stream,
            200,
            "OK",
            BuildSuccessHeaders(requestPath));
    }

    private static string BuildNotFoundHeaders() =>
        $"Content-Type: text/plain\r\n{CacheControlHeaders}";

    private static string BuildSuccessHeaders(string path) =>
        $"Content-Type: {EmbeddedWebAssetManifest.GetContentType(path)}\r\n{CacheControlHeaders}";
}
