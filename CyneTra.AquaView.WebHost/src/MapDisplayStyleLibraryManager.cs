/*
 * Stores and retrieves named Map Display styles as JSON files in a per-dashboard folder under the
 * project folder, and reports expected outcomes as a MapDisplayStyleLibraryResult. Read and Write
 * take a JSON arguments object and validate its trimmed name. They reach the style's file through
 * GetFolder plus the name with a .json suffix. ReadEntry parses one file and takes its revision
 * from a hash of the raw bytes, so any byte change gives a new revision. Write compares that
 * revision with the caller's expectedRevision before replacing a file, then returns the re-read
 * entry so the caller holds the new revision for its next save.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace CyneTra.AquaView.WebHost;

public sealed record MapDisplayStyleCleanupResult(bool StylesRestored, int RestoredFileCount, string[] Errors);

/// <summary>
/// One row of the list Read returns when no name is given; it has no style body or revision.
/// </summary>
public sealed record MapDisplayStyleLibrarySummary(string Name, string UpdatedAtUtc);

/// <summary>
/// Outcome is one of the fixed kebab-case strings set by the factories below; only Success and
/// Conflict carry a payload.
/// </summary>
public sealed record MapDisplayStyleLibraryResult(string Outcome, string? Message, object? Payload)
{
    public static MapDisplayStyleLibraryResult Success(object? payload) => new("success", null, payload);
    public static MapDisplayStyleLibraryResult Conflict(string message, object? payload) => new("conflict", message, payload);
    public static MapDisplayStyleLibraryResult NotFound(string message) => new("not-found", message, null);
    public static MapDisplayStyleLibraryResult Invalid(string message) => new("invalid-request", message, null);
    public static MapDisplayStyleLibraryResult Unavailable(string message) => new("not-ready", message, null);
    public static MapDisplayStyleLibraryResult Error(string message) => new("error", message, null);
}

/// <summary>
/// Named Map Display styles saved in the project folder, one JSON file per style under
/// .aquaview/dashboard/styles/&lt;dashboard&gt;/. A style's revision is the SHA-256 of its file, so
/// a write that names an older revision gets a conflict instead of overwriting.
/// </summary>
public static class MapDisplayStyleLibraryService
{
    /// <summary>
    /// Read and Write always use this dashboard name, and it becomes the last folder segment.
    /// </summary>
    private const string MapDisplayDashboard = "Map Display";

    /// <summary>
    /// Without a "name" argument lists the saved styles; with one returns that style.
    /// </summary>
    public static MapDisplayStyleLibraryResult Read(string projectFolder, JsonElement arguments)
    {
        var folder = GetFolder(projectFolder, MapDisplayDashboard);
        var name = ReadName(arguments);
        // A missing or non-string name means a listing; a blank string is still a name and falls
        // through to validation below.
        if (name is null)
        {
            // The listing is ordered case-insensitively by each file's stored name, not by its
            // file name.
            var summaries = ReadAll(folder)
                .Select(entry => new MapDisplayStyleLibrarySummary(entry.Name, entry.UpdatedAtUtc))
                .ToArray();
            return MapDisplayStyleLibraryResult.Success(new { styles = summaries });
        }

        if (!IsValidName(name)) return MapDisplayStyleLibraryResult.Invalid("Style names must be 1-100 characters that are valid in a file name.");
        var existing = ReadEntry(Path.Combine(folder, name + ".json"));
        return existing is null
            ? MapDisplayStyleLibraryResult.NotFound($"Map Display style '{name}' was not found.")
            : MapDisplayStyleLibraryResult.Success(existing);
    }

    /// <summary>
    /// Saves arguments.style under arguments.name. arguments.expectedRevision must match the saved
    /// style's revision when one exists (null or absent when creating).
    /// </summary>
    public static MapDisplayStyleLibraryResult Write(string projectFolder, JsonElement arguments)
    {
        var name = ReadName(arguments);
        if (name is null || !IsValidName(name)) return MapDisplayStyleLibraryResult.Invalid("Style names must be 1-100 characters that are valid in a file name.");
        if (!arguments.TryGetProperty("style", out var style) || style.ValueKind != JsonValueKind.Object)
            return MapDisplayStyleLibraryResult.Invalid("A style object is required.");
        // Any non-string value, such as a number, counts as no expected revision.
        var expectedRevision = arguments.TryGetProperty("expectedRevision", out var revisionElement) && revisionElement.ValueKind == JsonValueKind.String
            ? revisionElement.GetString()
            : null;

        var folder = GetFolder(projectFolder, MapDisplayDashboard);
        var path = Path.Combine(folder, name + ".json");
        var existing = ReadEntry(path);
        // With no existing file the expected revision is not compared, so a create succeeds
        // whatever the caller sends; with a file, a null expected revision never equals its hash
        // and gives a conflict carrying the current entry.
        if (existing is not null && !string.Equals(existing.Revision, expectedRevision, StringComparison.Ordinal))
            return MapDisplayStyleLibraryResult.Conflict($"Map Display style '{name}' was changed by another save.", existing);

        // Creates the dashboard folder on the first save.
        Directory.CreateDirectory(folder);
        var updatedAtUtc = DateTime.UtcNow.ToString("O");
        File.WriteAllText(path, JsonSerializer.Serialize(new { name, updatedAtUtc, style }));
        // Re-reads the file so the returned revision is the hash of exactly the bytes just
        // written.
        return MapDisplayStyleLibraryResult.Success(ReadEntry(path));
    }

    /// <summary>
    /// Every saved style of a dashboard, for a static package; empty without a project folder.
    /// </summary>
    public static object[] ExportDashboardStyles(string? projectFolder, string dashboardName)
    {
        // A whitespace-only folder counts as missing too.
        if (string.IsNullOrWhiteSpace(projectFolder)) return [];
        return ReadAll(GetFolder(projectFolder!, dashboardName))
            .Select(entry => (object)new { name = entry.Name, updatedAtUtc = entry.UpdatedAtUtc, style = entry.Style })
            .ToArray();
    }

    private sealed record StyleEntry(string Name, string UpdatedAtUtc, string Revision, JsonElement Style);

    private static string GetFolder(string projectFolder, string dashboardName)
        => Path.Combine(projectFolder, ".aquaview", "dashboard", "styles", dashboardName);

    /// <summary>
    /// Trimming means " Night " and "Night" address the same file, and a name of only spaces
    /// becomes empty and fails IsValidName.
    /// </summary>
    private static string? ReadName(JsonElement arguments)
        => arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty("name", out var name) && name.ValueKind == JsonValueKind.String
            ? name.GetString()?.Trim()
            : null;

    /// <summary>
    /// The separator and dot checks keep the name inside the style folder; for example "../x" is
    /// rejected for its slash, and ".." alone is rejected explicitly.
    /// </summary>
    private static bool IsValidName(string name)
        => name.Length is > 0 and <= 100 && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOfAny(['\\', '/', ':']) < 0 && name != "." && name != "..";

    private static IEnumerable<StyleEntry> ReadAll(string folder)
    {
        if (!Directory.Exists(folder)) return [];
        // ToArray reads, filters and sorts all files before returning.
        return Directory.EnumerateFiles(folder, "*.json")
            .Select(ReadEntry)
            .Where(entry => entry is not null)
            .Select(entry => entry!)
            .OrderBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static StyleEntry? ReadEntry(string path)
    {
        if (!File.Exists(path)) return null;
        var bytes = File.ReadAllBytes(path);
        // The hash is taken from the same bytes that were parsed, so revision and content match.
        using var document = JsonDocument.Parse(bytes);
        var root = document.RootElement;
        return new StyleEntry(
            root.GetProperty("name").GetString() ?? Path.GetFileNameWithoutExtension(path),
            root.TryGetProperty("updatedAtUtc", out var updated) ? updated.GetString() ?? string.Empty : string.Empty,
            Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant(),
            root.GetProperty("style").Clone());
    }
}
