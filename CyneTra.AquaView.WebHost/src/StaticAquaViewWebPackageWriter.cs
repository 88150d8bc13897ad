/*
 * Exports an embedded web viewer as a static folder. WriteShell copies the assembly's embedded web
 * assets into an output folder and rewrites the copied index.html so it loads plain deferred
 * scripts and a relative stylesheet instead of module entry points. It then checks that every
 * local reference in the page and in the copied CSS points at a file it copied. ResolveOutputPath
 * and ValidateRelativePath guard every path written or checked, keeping it inside the output root
 * and off reparse points. Reference checks are measured against the copied-path set built during
 * copying, so copying must finish before validation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace CyneTra.AquaView.WebHost;

internal sealed class StaticAquaViewWebPackageWriter
{
    private readonly Assembly _webAssetsAssembly;
    /// <summary>
    /// Shared by WriteText so that exported text files are written without a byte order mark.
    /// </summary>
    private static readonly Encoding Utf8WithoutBom = new UTF8Encoding(false);

    internal StaticAquaViewWebPackageWriter(Assembly webAssetsAssembly)
    {
        _webAssetsAssembly = webAssetsAssembly ?? throw new ArgumentNullException(nameof(webAssetsAssembly));
    }

    internal void WriteShell(string outputFolder, string bootstrapRelativePath, string startupScript,
        IReadOnlyList<string>? additionalScripts = null, string? pageTitle = null, string? pageDescription = null)
    {
        // The bootstrap and extra script paths are checked before any file is written, so a bad
        // path fails the export without leaving partial output.
        var root = Path.GetFullPath(outputFolder);
        ValidateRelativePath(bootstrapRelativePath);
        ResolveOutputPath(root, bootstrapRelativePath);
        foreach (var script in additionalScripts ?? Array.Empty<string>())
        {
            ResolveOutputPath(root, script);
        }

        var resources = EmbeddedWebAssetManifest.BuildResourceMap(_webAssetsAssembly);
        // These three keys must exist, because the copy loop and the HTML rewrite below depend on
        // them.
        string[] requiredRuntimePaths = ["/index.html", "/static/assets/index-static.js", "/static/assets/index-static.css"];
        var missing = requiredRuntimePaths.Where(path => !resources.ContainsKey(path)).ToArray();
        if (missing.Length > 0)
        {
            throw new InvalidOperationException("Embedded AquaView static assets are missing required paths: " + string.Join(", ", missing));
        }
        var copiedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Ordering the keys case-insensitively makes the copy order deterministic.
        foreach (var pair in resources.OrderBy(item => item.Key, StringComparer.OrdinalIgnoreCase))
        {
            string relative;
            // A /static/ key maps to the output root, so /static/assets/index-static.js becomes
            // assets/index-static.js.
            if (pair.Key.StartsWith("/static/", StringComparison.OrdinalIgnoreCase))
            {
                relative = pair.Key.Substring("/static/".Length);
            }
            else if (pair.Key.StartsWith("/assets/", StringComparison.OrdinalIgnoreCase)
                     || resources.ContainsKey("/static" + pair.Key))
            {
                // Keys under /assets/ and keys shadowed by a /static counterpart are skipped, so
                // /index.html is dropped when /static/index.html exists.
                continue;
            }
            else
            {
                relative = pair.Key.TrimStart('/');
            }

            var target = ResolveOutputPath(root, relative);
            // Two keys that resolve to the same target, compared case-insensitively, abort the
            // export instead of overwriting each other.
            if (!copiedPaths.Add(target)) throw new InvalidOperationException("Duplicate static package resource: " + relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            using var stream = _webAssetsAssembly.GetManifestResourceStream(pair.Value)
                               ?? throw new InvalidOperationException("Cannot read embedded static package resource: " + relative);
            using var destination = File.Create(target);
            stream.CopyTo(destination);
        }

        // The index read here is whichever copy landed at the output root during copying.
        var indexPath = ResolveOutputPath(root, "index.html");
        var html = File.ReadAllText(indexPath, Encoding.UTF8);
        // Each entry point must appear exactly once, so the ordinal Replace calls below each swap
        // one known tag and the description lands before a single </head>.
        if (Count(html, "<script type=\"module\" crossorigin src=\"/assets/index.js\"></script>") != 1
            || Count(html, "<link rel=\"stylesheet\" crossorigin href=\"/assets/index.css\">") != 1
            || Count(html, "</head>") != 1)
        {
            throw new InvalidOperationException("Embedded AquaView index.html does not contain the expected static shell entry points.");
        }
        if (pageTitle is not null)
        {
            // When a title is requested, the page must already hold exactly one title element,
            // whose content is then replaced with the HTML-encoded title.
            if (Regex.Matches(html, @"<title\b[^>]*>.*?</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Count != 1)
            {
                throw new InvalidOperationException("Embedded AquaView index.html must contain exactly one page title.");
            }

            html = Regex.Replace(
                html,
                @"<title\b[^>]*>.*?</title>",
                _ => "<title>" + WebUtility.HtmlEncode(pageTitle) + "</title>",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
        if (pageDescription is not null)
        {
            // Any existing description meta tags are removed first, so the page ends up with only
            // the new one.
            html = Regex.Replace(
                html,
                @"<meta\b[^>]*\bname\s*=\s*['""]description['""][^>]*>",
                string.Empty,
                RegexOptions.IgnoreCase);
            html = html.Replace(
                "</head>",
                "<meta name=\"description\" content=\"" + WebUtility.HtmlEncode(pageDescription) + "\">\n  </head>",
                StringComparison.Ordinal);
        }
        var extraScripts = string.Concat((additionalScripts ?? Array.Empty<string>())
            .Select(path => "<script defer src=\"./" + path + "\"></script>"));
        // The module entry is replaced by the caller's startup markup, inserted verbatim, followed
        // by deferred scripts in a fixed order: bootstrap, then additional scripts, then the
        // static bundle.
        html = html.Replace(
            "<script type=\"module\" crossorigin src=\"/assets/index.js\"></script>",
            startupScript + "<script defer src=\"./" + bootstrapRelativePath + "\"></script>" + extraScripts +
            "<script defer src=\"./assets/index-static.js\"></script>",
            StringComparison.Ordinal);
        html = html.Replace(
            "<link rel=\"stylesheet\" crossorigin href=\"/assets/index.css\">",
            "<link rel=\"stylesheet\" href=\"./assets/index-static.css\">",
            StringComparison.Ordinal);
        // Remaining root-absolute hrefs become folder-relative, so they resolve against the page's
        // folder instead of the site root.
        html = html.Replace("href=\"/", "href=\"./", StringComparison.Ordinal);
        // Any leftover module script or crossorigin attribute aborts the export.
        if (Regex.IsMatch(html, @"type\s*=\s*['""]module['""]|\bcrossorigin\b", RegexOptions.IgnoreCase))
            throw new InvalidOperationException("Exported AquaView shell still contains module or cross-origin dependencies.");

        foreach (Match match in Regex.Matches(html, @"(?:src|href)\s*=\s*['""]([^'""]+)['""]", RegexOptions.IgnoreCase))
        {
            var reference = match.Groups[1].Value;
            // The bootstrap and additional scripts are not in the copied set, so they are exempt
            // from the existence check.
            if (reference == "./" + bootstrapRelativePath) continue;
            if (additionalScripts?.Contains(reference.TrimStart('.', '/'), StringComparer.Ordinal) == true) continue;
            ValidateReference(root, root, reference, copiedPaths);
        }

        // CSS url() references resolve relative to the stylesheet's own folder, so
        // url(fonts/a.woff) in assets/x.css must match a copied assets/fonts/a.woff. Because ".."
        // segments are rejected, a url(../x) reference fails.
        foreach (var cssPath in copiedPaths.Where(path => path.EndsWith(".css", StringComparison.OrdinalIgnoreCase)))
        {
            var css = File.ReadAllText(cssPath, Encoding.UTF8);
            foreach (Match match in Regex.Matches(css, @"url\(\s*['"" ]?([^'""\)]+)['"" ]?\s*\)", RegexOptions.IgnoreCase))
            {
                ValidateReference(root, Path.GetDirectoryName(cssPath)!, match.Groups[1].Value.Trim(), copiedPaths);
            }
        }

        // The rewritten page is written only after every check has passed.
        WriteText(indexPath, html);
    }

    internal static void WriteText(string fullPath, string text)
    {
        // The parent folder is created first, so writes into new subfolders succeed.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fullPath))!);
        File.WriteAllText(fullPath, text, Utf8WithoutBom);
    }

    /// <summary>
    /// Counts non-overlapping occurrences: splitting "a&lt;/head&gt;b" on "&lt;/head&gt;" yields
    /// two parts, so the count is one.
    /// </summary>
    private static int Count(string text, string value) => text.Split([value], StringSplitOptions.None).Length - 1;

    private static void ValidateRelativePath(string path)
    {
        // Allows only letters, digits, underscore, dot, slash and hyphen. It also rejects empty,
        // "." or ".." segments, which rules out leading, trailing or doubled slashes.
        if (string.IsNullOrWhiteSpace(path) || !Regex.IsMatch(path, "^[A-Za-z0-9_./-]+$") ||
            path.Split('/').Any(segment => segment.Length == 0 || segment == "." || segment == ".."))
        {
            throw new InvalidOperationException("Static package paths must be safe relative paths without traversal.");
        }
    }

    private static string ResolveOutputPath(string root, string relativePath)
    {
        ValidateRelativePath(relativePath);
        // For example, root C:\out and assets/a.js give C:\out\assets\a.js. The prefix test uses a
        // trailing separator, so a sibling such as C:\out2 does not pass.
        var full = Path.GetFullPath(Path.Combine(root, relativePath.Replace('/', Path.DirectorySeparatorChar)));
        var normalizedRoot = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!full.StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Static package resource escapes the output folder.");
        // Walks from the target up through every ancestor, including those above the root, and
        // rejects any existing one marked as a reparse point. Parts of the path that do not exist
        // yet are skipped.
        for (var existing = full; existing is not null; existing = Path.GetDirectoryName(existing))
        {
            if ((File.Exists(existing) || Directory.Exists(existing)) &&
                (File.GetAttributes(existing) & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidOperationException("Static package output cannot contain a reparse point.");
            }
        }

        return full;
    }

    private static void ValidateReference(string root, string baseFolder, string reference, HashSet<string> copiedPaths)
    {
        // Data URIs, absolute http(s) URLs and fragment-only links are not checked.
        if (reference.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ||
            reference.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
            reference.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            reference.StartsWith("#", StringComparison.Ordinal))
        {
            return;
        }

        // The query and fragment are dropped and a leading ./ is removed before the path rules
        // apply, so ./assets/a.js?v=1 is checked as assets/a.js.
        var withoutQuery = reference.Split('?', '#')[0];
        if (withoutQuery.StartsWith("./", StringComparison.Ordinal)) withoutQuery = withoutQuery.Substring(2);
        ValidateRelativePath(withoutQuery);
        // The reference is rebased from baseFolder to a root-relative path so that
        // ResolveOutputPath can confine and resolve it.
        var relative = Path.GetRelativePath(root, Path.Combine(baseFolder, withoutQuery)).Replace('\\', '/');
        var full = ResolveOutputPath(root, relative);
        // A reference passes only if it names a file this export copied and that file still
        // exists.
        if (!copiedPaths.Contains(full) || !File.Exists(full))
            throw new InvalidOperationException("Static package references a missing resource: " + reference);
    }
}
