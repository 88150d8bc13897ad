using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CyneTra.AquaView;

internal static class EmbeddedWebAssetManifest
{
    private const string HostName = "aquaview.local";
    private const string ResourcePrefix = "CyneTra.AquaView.WebAssets.";

    private static readonly IReadOnlyDictionary<string, string> ContentTypes =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html",
            [".css"] = "text/css",
            [".js"] = "application/javascript",
            [".svg"] = "image/svg+xml",
            [".json"] = "application/json",
            [".png"] = "image/png",
            [".ico"] = "image/x-icon",
            [".woff"] = "font/woff",
            [".woff2"] = "font/woff2"
        };

    internal static IReadOnlyList<string> RequiredPaths { get; } = new[]
    {
        "/index.html",
        "/assets/index.js",
        "/assets/index.css"
    };

    internal static string AppOrigin => $"https://{HostName}";

    internal static string NormalizeRequestPath(string? requestPath)
    {
        var normalized = string.IsNullOrWhiteSpace(requestPath)
            ? "/"
            : requestPath.Trim();

        if (Uri.TryCreate(normalized, UriKind.Absolute, out var absoluteUri))
        {
            normalized = absoluteUri.AbsolutePath;
        }

        var queryIndex = normalized.IndexOfAny(['?', '#']);
        if (queryIndex >= 0)
        {
            normalized = normalized[..queryIndex];
        }

        if (string.IsNullOrWhiteSpace(normalized) || normalized == "/")
        {
            return RequiredPaths[0];
        }

        return normalized.StartsWith("/") ? normalized : $"/{normalized}";
    }

    internal static string GetContentType(string? requestPath)
    {
        var normalizedPath = NormalizeRequestPath(requestPath);
        var extension = Path.GetExtension(normalizedPath);
        return ContentTypes.TryGetValue(extension, out var contentType)
            ? contentType
            : "application/octet-stream";
    }

    internal static IReadOnlyDictionary<string, string> BuildResourceMap(Assembly assembly)
    {
        return assembly.GetManifestResourceNames()
            .Where(name => name.StartsWith(ResourcePrefix, StringComparison.Ordinal))
            .ToDictionary(
                name => NormalizeRequestPath("/" + name[ResourcePrefix.Length..].Replace('\\', '/')),
                name => name,
                StringComparer.OrdinalIgnoreCase);
    }

    internal static void EnsureRequiredPathsPresent(IReadOnlyDictionary<string, string> resourceMap)
    {
        var missingPaths = RequiredPaths
            .Where(requiredPath => !resourceMap.ContainsKey(requiredPath))
            .ToArray();

        if (missingPaths.Length > 0)
        {
            throw new InvalidOperationException(
                $"Embedded AquaView web assets are missing required paths: {string.Join(", ", missingPaths)}");
        }
    }
}
