/*
 * Serves the assembly's embedded web assets to a WebView2 control under a fixed virtual https
 * origin, so the page loads without a web server. The constructor maps request paths to resource
 * names, case-insensitively, and throws if a required path is missing. Attach registers a filter
 * for that origin and answers each intercepted request from the map. Unknown paths and absent
 * streams get a 404, and found ones a 200 with a content type chosen by extension. Every response
 * carries no-cache headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace CyneTra.AquaView;

public sealed class EmbeddedWebViewAssetHost
{
    private const string CacheControlHeaders =
        "Cache-Control: no-store, no-cache, must-revalidate\r\n" +
        "Pragma: no-cache\r\n" +
        "Expires: 0";

    private readonly Assembly _assembly;
    private readonly string _appVersionToken;
    private readonly IReadOnlyDictionary<string, string> _resourceMap;

    public EmbeddedWebViewAssetHost(Assembly assembly)
    {
        _assembly = assembly;
        // "N" formats the module version GUID as 32 hex digits without dashes; BuildAppUri appends
        // it to the start URL as ?v=.
        _appVersionToken = assembly.ManifestModule.ModuleVersionId.ToString("N");
        _resourceMap = EmbeddedWebAssetManifest.BuildResourceMap(assembly);
        EmbeddedWebAssetManifest.EnsureRequiredPathsPresent(_resourceMap);
    }

    public void Attach(WebView2 webView)
    {
        // This dereferences CoreWebView2, so the control must already be initialized before Attach
        // is called.
        webView.CoreWebView2.AddWebResourceRequestedFilter(
            $"{EmbeddedWebAssetManifest.AppOrigin}/*",
            CoreWebView2WebResourceContext.All);
        webView.CoreWebView2.WebResourceRequested += HandleWebResourceRequested;
    }

    public Uri BuildAppUri()
    {
        return new Uri($"{EmbeddedWebAssetManifest.AppOrigin}/index.html?v={_appVersionToken}");
    }

    private void HandleWebResourceRequested(
        object? sender,
        CoreWebView2WebResourceRequestedEventArgs e)
    {
        var coreWebView2 = (CoreWebView2)sender!;
        var relativePath = EmbeddedWebAssetManifest.NormalizeRequestPath(e.Request.Uri);

        if (!_resourceMap.TryGetValue(relativePath, out var resourceName))
        {
            e.Response = coreWebView2.Environment.CreateWebResourceResponse(
                Stream.Null,
                404,
                "Not Found",
                BuildNotFoundHeaders());
            return;
        }

        var stream = _assembly.GetManifestResourceStream(resourceName);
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
            BuildSuccessHeaders(relativePath));
    }

    private static string BuildNotFoundHeaders()
    {
        return $"Content-Type: text/plain\r\n{CacheControlHeaders}";
    }

    private static string BuildSuccessHeaders(string path)
    {
        var contentType = EmbeddedWebAssetManifest.GetContentType(path);
        return $"Content-Type: {contentType}\r\n{CacheControlHeaders}";
    }
}
