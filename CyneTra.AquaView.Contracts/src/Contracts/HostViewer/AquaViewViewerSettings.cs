/*
 * Holds the viewer's persisted display state and repairs it after loading: basemap, layer toggles,
 * cross-section buffers, symbology, per-asset styles, camera and saved presets.
 * AquaViewViewerSettings.Normalize is the entry point. It pins the version, fills a blank basemap
 * and calls the Normalize of each nested type; these change their input in place and return it, or
 * return a default when the input is null. Camera is the exception, because an invalid camera
 * becomes null rather than a default. Assets and presets with blank ids are dropped, and
 * ActivePresetId is cleared unless it names a built-in id or a preset that survives.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed class AquaViewViewerSettings
{
    public const int CurrentVersion = 4;

    public int Version { get; set; } = CurrentVersion;
    public bool DarkMode { get; set; }
    public string Basemap { get; set; } = "world-street";
    public bool ShowBuildings { get; set; } = true;
    public bool ShowWall { get; set; } = true;
    public bool ShowTerrain { get; set; }
    public bool GraphSelectionMode { get; set; }
    public AquaViewCrossSectionSettings CrossSection { get; set; } = AquaViewCrossSectionSettings.CreateDefault();
    public AquaViewSymbologySettings Symbology { get; set; } = AquaViewSymbologySettings.CreateDefault();
    public List<AquaViewNetworkAssetSettings> NetworkAssets { get; set; } = new();
    public AquaViewCameraSettings? Camera { get; set; }
    public List<AquaViewPresetSettings> Presets { get; set; } = new();
    public string? ActivePresetId { get; set; }
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// CreateDefault sets every field except UpdatedAtUtc, which keeps the initializer's current
    /// time, so the result matches a plain new() value for value.
    /// </summary>
    public static AquaViewViewerSettings CreateDefault() => new()
    {
        Version = CurrentVersion,
        DarkMode = false,
        Basemap = "world-street",
        ShowBuildings = true,
        ShowWall = true,
        ShowTerrain = false,
        GraphSelectionMode = false,
        CrossSection = AquaViewCrossSectionSettings.CreateDefault(),
        Symbology = AquaViewSymbologySettings.CreateDefault(),
        NetworkAssets = new List<AquaViewNetworkAssetSettings>(),
        Camera = null,
        Presets = new List<AquaViewPresetSettings>(),
        ActivePresetId = null
    };

    public static AquaViewViewerSettings Normalize(AquaViewViewerSettings? settings)
    {
        var normalized = settings ?? CreateDefault();
        // A stored version is overwritten, not compared, so settings written with an older number
        // are treated as current.
        normalized.Version = CurrentVersion;
        normalized.Basemap = string.IsNullOrWhiteSpace(normalized.Basemap) ? "world-street" : normalized.Basemap;
        normalized.CrossSection = AquaViewCrossSectionSettings.Normalize(normalized.CrossSection);
        normalized.Symbology = AquaViewSymbologySettings.Normalize(normalized.Symbology);
        // The ??= guards cover JSON that held an explicit null for a list; if the key is absent,
        // the initializer's empty list remains.
        normalized.NetworkAssets ??= new List<AquaViewNetworkAssetSettings>();
        normalized.Camera = AquaViewCameraSettings.Normalize(normalized.Camera);
        normalized.Presets ??= new List<AquaViewPresetSettings>();

        // Ids are trimmed, and blank PointSymbol or LineStyle become null, so afterwards only null
        // marks a missing style.
        foreach (var asset in normalized.NetworkAssets)
        {
            asset.Id = string.IsNullOrWhiteSpace(asset.Id) ? string.Empty : asset.Id.Trim();
            asset.PointSymbol = string.IsNullOrWhiteSpace(asset.PointSymbol) ? null : asset.PointSymbol;
            asset.LineStyle = string.IsNullOrWhiteSpace(asset.LineStyle) ? null : asset.LineStyle;
        }

        // Removal runs after trimming, so an Id of "  " is dropped; entries that share an Id are
        // all kept.
        normalized.NetworkAssets.RemoveAll(asset => string.IsNullOrWhiteSpace(asset.Id));

        foreach (var preset in normalized.Presets)
        {
            preset.Id = string.IsNullOrWhiteSpace(preset.Id) ? string.Empty : preset.Id.Trim();
            preset.Name = string.IsNullOrWhiteSpace(preset.Name) ? string.Empty : preset.Name.Trim();
            // CreatedAtUtc must be filled before UpdatedAtUtc, because a blank UpdatedAtUtc copies
            // it, so both end up as the Unix epoch in round-trip "O" format when both are blank.
            // Neither string is parsed, so any non-blank text is kept as is.
            preset.CreatedAtUtc = string.IsNullOrWhiteSpace(preset.CreatedAtUtc)
                ? DateTime.UnixEpoch.ToString("O")
                : preset.CreatedAtUtc;
            preset.UpdatedAtUtc = string.IsNullOrWhiteSpace(preset.UpdatedAtUtc)
                ? preset.CreatedAtUtc
                : preset.UpdatedAtUtc;
            preset.ThumbnailUrl = string.IsNullOrWhiteSpace(preset.ThumbnailUrl) ? null : preset.ThumbnailUrl;
            // The snapshot is normalized even for presets that the RemoveAll below discards.
            preset.Snapshot = AquaViewPresetSnapshotSettings.Normalize(preset.Snapshot);
        }

        // A preset needs both a non-blank Id and a non-blank Name to stay; both were trimmed in
        // the loop above.
        normalized.Presets.RemoveAll(preset => string.IsNullOrWhiteSpace(preset.Id) || string.IsNullOrWhiteSpace(preset.Name));
        normalized.ActivePresetId = string.IsNullOrWhiteSpace(normalized.ActivePresetId) ? null : normalized.ActivePresetId.Trim();
        // The match is ordinal and case-sensitive: "builtin-urban-hydrology" stays even when
        // Presets is empty, while "Builtin-Urban-Hydrology" with no matching preset is cleared to
        // null.
        if (normalized.ActivePresetId is not null
            && !BuiltinPresetIds.Contains(normalized.ActivePresetId)
            && !normalized.Presets.Exists(preset => string.Equals(preset.Id, normalized.ActivePresetId, StringComparison.Ordinal)))
        {
            normalized.ActivePresetId = null;
        }

        return normalized;
    }

    /// <summary>
    /// Built-in preset ids count as valid for ActivePresetId without any entry in Presets.
    /// </summary>
    private static readonly HashSet<string> BuiltinPresetIds = new(StringComparer.Ordinal)
    {
        "builtin-open-channels-natural-topography",
        "builtin-urban-hydrology"
    };
}

public sealed class AquaViewCrossSectionSettings
{
    public double LeftBuffer { get; set; } = 25;
    public double RightBuffer { get; set; } = 25;

    public static AquaViewCrossSectionSettings CreateDefault() => new();

    public static AquaViewCrossSectionSettings Normalize(AquaViewCrossSectionSettings? settings)
    {
        var normalized = settings ?? CreateDefault();
        normalized.LeftBuffer = NormalizeBuffer(normalized.LeftBuffer);
        normalized.RightBuffer = NormalizeBuffer(normalized.RightBuffer);
        return normalized;
    }

    /// <summary>
    /// Non-finite values reset to 25 and negative values flip sign, so NaN gives 25 and -10 gives
    /// 10.
    /// </summary>
    private static double NormalizeBuffer(double value) =>
        double.IsFinite(value) ? Math.Abs(value) : 25;
}

public sealed class AquaViewPresetSettings
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string CreatedAtUtc { get; set; } = DateTime.UnixEpoch.ToString("O");
    public string UpdatedAtUtc { get; set; } = DateTime.UnixEpoch.ToString("O");
    /// <summary>
    /// Normalize never reads or changes this flag.
    /// </summary>
    public bool Builtin { get; set; }
    public AquaViewPresetSnapshotSettings Snapshot { get; set; } = AquaViewPresetSnapshotSettings.CreateDefault();
    public string? ThumbnailUrl { get; set; }
}

/// <summary>
/// The snapshot holds the top-level display fields but has no cross-section buffers, presets,
/// version or timestamp.
/// </summary>
public sealed class AquaViewPresetSnapshotSettings
{
    public bool DarkMode { get; set; }
    public string Basemap { get; set; } = "world-street";
    public bool ShowBuildings { get; set; } = true;
    public bool ShowWall { get; set; } = true;
    public bool ShowTerrain { get; set; }
    public bool GraphSelectionMode { get; set; }
    public AquaViewSymbologySettings Symbology { get; set; } = AquaViewSymbologySettings.CreateDefault();
    public List<AquaViewNetworkAssetSettings> NetworkAssets { get; set; } = new();
    public AquaViewCameraSettings? Camera { get; set; }

    public static AquaViewPresetSnapshotSettings CreateDefault() => new();

    public static AquaViewPresetSnapshotSettings Normalize(AquaViewPresetSnapshotSettings? snapshot)
    {
        var normalized = snapshot ?? CreateDefault();
        normalized.Basemap = string.IsNullOrWhiteSpace(normalized.Basemap) ? "world-street" : normalized.Basemap;
        normalized.Symbology = AquaViewSymbologySettings.Normalize(normalized.Symbology);
        normalized.NetworkAssets ??= new List<AquaViewNetworkAssetSettings>();
        normalized.Camera = AquaViewCameraSettings.Normalize(normalized.Camera);

        // This applies the same asset cleanup as the top-level settings: ids are trimmed, blank
        // styles become null and blank ids are removed.
        foreach (var asset in normalized.NetworkAssets)
        {
            asset.Id = string.IsNullOrWhiteSpace(asset.Id) ? string.Empty : asset.Id.Trim();
            asset.PointSymbol = string.IsNullOrWhiteSpace(asset.PointSymbol) ? null : asset.PointSymbol;
            asset.LineStyle = string.IsNullOrWhiteSpace(asset.LineStyle) ? null : asset.LineStyle;
        }

        normalized.NetworkAssets.RemoveAll(asset => string.IsNullOrWhiteSpace(asset.Id));
        return normalized;
    }
}

public sealed class AquaViewCameraSettings
{
    public double Longitude { get; set; }
    public double Latitude { get; set; }
    public double Zoom { get; set; }
    public double Bearing { get; set; }
    public double Pitch { get; set; }

    /// <summary>
    /// If any component is NaN or infinite, the whole camera is discarded and null is returned
    /// instead of a default, so callers must allow a null camera.
    /// </summary>
    public static AquaViewCameraSettings? Normalize(AquaViewCameraSettings? camera)
    {
        if (camera is null
            || !double.IsFinite(camera.Longitude)
            || !double.IsFinite(camera.Latitude)
            || !double.IsFinite(camera.Zoom)
            || !double.IsFinite(camera.Bearing)
            || !double.IsFinite(camera.Pitch))
        {
            return null;
        }

        // Only four components are clamped: Longitude 190 becomes 180, Pitch -5 becomes 0, and
        // Zoom 30 becomes 24. Bearing is kept as given, so 400 stays 400.
        camera.Longitude = Math.Clamp(camera.Longitude, -180, 180);
        // ±85.051129 is the latitude limit of the Web Mercator projection.
        camera.Latitude = Math.Clamp(camera.Latitude, -85.051129, 85.051129);
        camera.Zoom = Math.Clamp(camera.Zoom, 0, 24);
        camera.Pitch = Math.Clamp(camera.Pitch, 0, 85);
        return camera;
    }
}
