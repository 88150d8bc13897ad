using System.Globalization;
using System.Text.Json;

namespace CyneTra.AquaView;

/// <summary>
/// A terrain cache: its root folder and the tiles/{z}/{x}/{y}.png folder beneath it.
/// </summary>
internal sealed record ResolvedTerrainDescriptor(string TerrainRootPath, string TilesPath);

/// <summary>
/// Finds terrain caches on disk and reads their bounds for the page.
/// </summary>
internal static class AquaViewStandaloneTerrainStore
{
    /// <summary>
    /// Accepts the terrain root, its tiles folder, or a file inside the root (such as its
    /// manifest.json).
    /// </summary>
    public static ResolvedTerrainDescriptor ResolveFromPath(string path)
    {
        var fullPath = Path.GetFullPath(path);
        var folder = File.Exists(fullPath) ? Path.GetDirectoryName(fullPath)! : fullPath;
        folder = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (!Directory.Exists(Path.Combine(folder, "tiles"))
            && string.Equals(Path.GetFileName(folder), "tiles", StringComparison.OrdinalIgnoreCase))
        {
            return new ResolvedTerrainDescriptor(Path.GetDirectoryName(folder)!, folder);
        }

        return new ResolvedTerrainDescriptor(folder, Path.Combine(folder, "tiles"));
    }

    /// <summary>
    /// Resolves the manifest's terrain folders inside the scenario root; blank values take the
    /// Terrain and Terrain/tiles defaults.
    /// </summary>
    public static ResolvedTerrainDescriptor ResolveFromScenario(string scenarioRoot, string? rootPath, string? tilesPath)
    {
        var root = string.IsNullOrWhiteSpace(rootPath) ? "Terrain" : rootPath!.Trim();
        var tiles = string.IsNullOrWhiteSpace(tilesPath) ? Path.Combine(root, "tiles") : tilesPath!.Trim();
        return new ResolvedTerrainDescriptor(
            AquaViewStandaloneScenarioPaths.ResolveContainedPath(scenarioRoot, root, "terrain folder"),
            AquaViewStandaloneScenarioPaths.ResolveContainedPath(scenarioRoot, tiles, "terrain tiles folder"));
    }

    public static object BuildSourceSummary(ResolvedTerrainDescriptor descriptor)
    {
        var zoomLevels = Directory.Exists(descriptor.TilesPath)
            ? Directory.EnumerateDirectories(descriptor.TilesPath)
                .Select(Path.GetFileName)
                .Where(name => int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
                .OrderBy(name => int.Parse(name!, CultureInfo.InvariantCulture))
                .ToArray()
            : [];
        var tileCount = Directory.Exists(descriptor.TilesPath)
            ? Directory.EnumerateFiles(descriptor.TilesPath, "*.png", SearchOption.AllDirectories).Count()
            : 0;
        return new
        {
            entries = new object[]
            {
                new { label = "Folder", value = descriptor.TerrainRootPath },
                new { label = "Tiles", value = tileCount.ToString("N0", CultureInfo.InvariantCulture) },
                new { label = "Zoom", value = zoomLevels.Length == 0 ? "n/a" : zoomLevels.First() + "-" + zoomLevels.Last() },
            }
        };
    }

    /// <summary>
    /// Reads minLon/maxLon/minLat/maxLat from a scenario manifest's terrain section or from a
    /// terrain manifest's top level. Returns "null" when the file is missing or has no usable
    /// bounds.
    /// </summary>
    public static string ReadBoundsJson(string manifestPath)
    {
        if (!File.Exists(manifestPath))
        {
            return "null";
        }

        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(manifestPath));
            var root = document.RootElement;
            var source = TryGetProperty(root, "terrain", out var terrain) && terrain.ValueKind == JsonValueKind.Object ? terrain : root;
            if (!TryGetNumber(source, "minLon", out var minLon) || !TryGetNumber(source, "maxLon", out var maxLon)
                || !TryGetNumber(source, "minLat", out var minLat) || !TryGetNumber(source, "maxLat", out var maxLat)
                || minLon >= maxLon || minLat >= maxLat)
            {
                return "null";
            }

            return JsonSerializer.Serialize(new { minLon, maxLon, minLat, maxLat });
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            return "null";
        }
    }

    private static bool TryGetProperty(JsonElement element, string name, out JsonElement value)
    {
        value = default;
        if (element.ValueKind != JsonValueKind.Object) return false;
        foreach (var property in element.EnumerateObject())
        {
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                value = property.Value;
                return true;
            }
        }

        return false;
    }

    private static bool TryGetNumber(JsonElement element, string name, out double value)
    {
        value = 0;
        return TryGetProperty(element, name, out var property)
            && property.ValueKind == JsonValueKind.Number
            && property.TryGetDouble(out value)
            && double.IsFinite(value);
    }
}
