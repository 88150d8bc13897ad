/*
 * Maps request URLs under a private virtual host onto resources embedded in the assembly, and
 * picks a content type for each one. BuildResourceMap turns manifest resource names into
 * normalized paths. EnsureRequiredPathsPresent checks that the entry page and its script and
 * stylesheet are among them. NormalizeRequestPath is the shared rule that makes incoming request
 * URIs match those map keys, and GetContentType uses the same normalization so the header agrees
 * with the resource that was chosen.
 */
using System.Reflection;

namespace CyneTra.AquaView;

internal static class EmbeddedWebAssetManifest
{
    private const string HostName = "aquaview.local";
    private const string ResourcePrefix = "CyneTra.AquaView.WebAssets.";
    /// <summary>
    /// Lookup ignores case, so ".JS" still maps to application/javascript. An extension not listed
    /// here falls back to application/octet-stream in GetContentType.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        [".html"] = "text/html",
        [".css"] = "text/css",
        [".js"] = "application/javascript",
        [".svg"] = "image/svg+xml",
        [".json"] = "application/json",
        [".png"] = "image/png",
        [".ico"] = "image/x-icon",
        [".woff"] = "font/woff",
        [".woff2"] = "font/woff2",
    };

    internal static IReadOnlyList<string> RequiredPaths { get; } =
    [
        "/index.html",
        "/assets/index.js",
        "/assets/index.css",
    ];

    internal static string AppOrigin => $"https://{HostName}";

    internal static string NormalizeRequestPath(string requestPath)
    {
        var value = string.IsNullOrWhiteSpace(requestPath) ? "/" : requestPath.Trim();

        if (Uri.TryCreate(value, UriKind.Absolute, out var uri))
        {
            value = uri.AbsolutePath;
        }

        var queryIndex = value.IndexOfAny(['?', '#']);
        if (queryIndex >= 0)
        {
            value = value[..queryIndex];
        }

        if (string.IsNullOrWhiteSpace(value) || value == "/")
        {
            return "/index.html";
        }

        // A leading slash is added so "assets/index.css" and "/assets/index.css" give the same map
        // key.
        return value.StartsWith("/", StringComparison.Ordinal) ? value : $"/{value}";
    }

    internal static string GetContentType(string requestPath)
    {
        var extension = Path.GetExtension(NormalizeRequestPath(requestPath));
        return ContentTypes.TryGetValue(extension, out var contentType)
            ? contentType
            : "application/octet-stream";
    }

    internal static IReadOnlyDictionary<string, string> BuildResourceMap(Assembly assembly)
    {
        // The prefix is cut and backslashes become slashes, so
        // "CyneTra.AquaView.WebAssets.assets\index.js" maps to "/assets/index.js". Two names
        // differing only in case throw, because keys compare case-insensitively.
        return assembly.GetManifestResourceNames()
            .Where(name => name.StartsWith(ResourcePrefix, StringComparison.Ordinal))
            .ToDictionary(
                name => NormalizeRequestPath("/" + name[ResourcePrefix.Length..].Replace('\\', '/')),
                name => name,
                StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Collects every missing path before throwing, so one message lists them all, for example
    /// "missing required paths: /assets/index.js, /assets/index.css".
    /// </summary>
    internal static void EnsureRequiredPathsPresent(IReadOnlyDictionary<string, string> resourceMap)
    {
        var missing = RequiredPaths
            .Where(requiredPath => !resourceMap.ContainsKey(requiredPath))
            .ToArray();

        if (missing.Length > 0)
        {
            throw new InvalidOperationException(
                $"Embedded AquaView web assets are missing required paths: {string.Join(", ", missing)}");
        }
    }
}
