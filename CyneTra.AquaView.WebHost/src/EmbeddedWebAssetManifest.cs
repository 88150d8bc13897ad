/*
 * Maps embedded resources whose names start with the web-asset prefix to site-relative request
 * paths, and reduces incoming request URIs to that same form so the two can be matched by plain
 * lookup. BuildResourceMap builds its keys with NormalizeRequestPath, so map keys and normalized
 * request paths always share one shape. EnsureRequiredPathsPresent is meant to run on the built
 * map before any serving, and GetContentType picks a MIME type from a path's extension.
 */
namespace CyneTra.AquaView.WebHost;

internal static class EmbeddedWebAssetManifest
{
    private const string HostName = "aquaview.local";
    private const string ResourcePrefix = "CyneTra.AquaView.WebAssets.";

    internal static string AppOrigin => $"https://{HostName}";

    internal static string NormalizeRequestPath(string requestPath)
    {
        // Null, empty or whitespace input becomes "/", which is turned into "/index.html" further
        // down.
        var normalized = string.IsNullOrWhiteSpace(requestPath) ? "/" : requestPath.Trim();
        if (Uri.TryCreate(normalized, UriKind.Absolute, out var absoluteUri))
        {
            normalized = absoluteUri.AbsolutePath;
        }

        // Relative input keeps its query or fragment until here, so "index.html?v=1" becomes
        // "index.html" and then "/index.html".
        var queryStart = normalized.IndexOfAny(['?', '#']);
        if (queryStart >= 0)
        {
            normalized = normalized[..queryStart];
        }

        // Input that was only a query, such as "?x", is empty at this point and also maps to the
        // start page.
        if (string.IsNullOrWhiteSpace(normalized) || normalized == "/")
        {
            return "/index.html";
        }

        // Adding a leading slash to relative names keeps keys and lookups in the same form,
        // whether or not the slash was there.
        return normalized.StartsWith("/", StringComparison.Ordinal) ? normalized : $"/{normalized}";
    }

    internal static string GetContentType(string requestPath)
    {
        // A path with no extension or an unlisted one yields "application/octet-stream".
        var extension = Path.GetExtension(NormalizeRequestPath(requestPath));
        return ContentTypes.TryGetValue(extension, out var contentType)
            ? contentType
            : "application/octet-stream";
    }

    /// <summary>
    /// Only '\' and '/' in a resource name become path separators; dots stay as written, so
    /// "CyneTra.AquaView.WebAssets.index.html" maps to "/index.html". Keys ignore case, and two
    /// names that normalize alike make ToDictionary throw.
    /// </summary>
    internal static IReadOnlyDictionary<string, string> BuildResourceMap(System.Reflection.Assembly assembly)
    {
        return assembly
            .GetManifestResourceNames()
            .Where(name => name.StartsWith(ResourcePrefix, StringComparison.Ordinal))
            .ToDictionary(
                name => NormalizeRequestPath("/" + name[ResourcePrefix.Length..].Replace('\\', '/')),
                name => name,
                StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// All missing paths are gathered first, so one exception names every gap.
    /// </summary>
    internal static void EnsureRequiredPathsPresent(IReadOnlyDictionary<string, string> resourceMap)
    {
        var missing = RequiredPaths
            .Where(requiredPath => !resourceMap.ContainsKey(requiredPath))
            .ToArray();

        if (missing.Length > 0)
        {
            throw new InvalidOperationException(
                "Embedded AquaView web assets are missing required paths: " + string.Join(", ", missing));
        }
    }

    /// <summary>
    /// The comparer ignores case, so ".HTML" and ".Js" resolve like their lowercase forms.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> ContentTypes =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html",
            [".css"] = "text/css",
            [".js"] = "application/javascript",
            [".svg"] = "image/svg+xml",
            [".json"] = "application/json",
            [".png"] = "image/png",
            [".jpg"] = "image/jpeg",
            [".wasm"] = "application/wasm",
            [".ico"] = "image/x-icon",
            [".woff"] = "font/woff",
            [".woff2"] = "font/woff2"
        };

    /// <summary>
    /// These are compared against the map's own keys, so case is ignored when the map comes from
    /// BuildResourceMap.
    /// </summary>
    internal static IReadOnlyList<string> RequiredPaths { get; } = [
        "/index.html",
        "/assets/index.js",
        "/assets/index.css"
    ];
}
