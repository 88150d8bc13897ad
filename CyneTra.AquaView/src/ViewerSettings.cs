/*
 * Holds the viewer's persisted display state and reads and writes it as JSON. ReadData and
 * SaveData both run Normalize, which changes the instance in place: it pins the version, fills
 * blank strings with defaults, clamps symbology numbers and removes network asset entries without
 * an id. Files are written in camelCase and read case-insensitively, so a saved file reads back.
 * Both I/O methods swallow every exception and report it as null or false.
 */
namespace CyneTra.AquaView;

using System.IO;
using System.Text.Json;

/// <summary>
/// Persisted Aqua-View viewer settings.
/// These are not imported network layer properties.
/// </summary>
public sealed class AquaViewViewerSettings
{
    /// <summary>Viewer settings format version written to disk.</summary>
    public const int CurrentVersion = 1;

    /// <summary>Viewer settings schema version.</summary>
    public int Version { get; set; } = CurrentVersion;

    /// <summary>Whether dark mode is enabled.</summary>
    public bool DarkMode { get; set; }

    /// <summary>Selected basemap id.</summary>
    public string Basemap { get; set; } = "world-street";

    /// <summary>Whether building footprints are visible.</summary>
    public bool ShowBuildings { get; set; } = true;

    /// <summary>Whether the terrain raster layer is visible.</summary>
    public bool ShowTerrain { get; set; }

    /// <summary>Whether graph selection mode is active.</summary>
    public bool GraphSelectionMode { get; set; }

    /// <summary>Aqua-View-owned symbology settings.</summary>
    public AquaViewSymbologySettings Symbology { get; set; } = AquaViewSymbologySettings.CreateDefault();

    /// <summary>Per-asset overrides for imported network layers.</summary>
    public List<AquaViewNetworkAssetSettings> NetworkAssets { get; set; } = new();

    /// <summary>UTC timestamp of the last viewer-settings write.</summary>
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Creates the default viewer settings used by the AquaView shell.
    /// </summary>
    public static AquaViewViewerSettings CreateDefault()
    {
        // Repeats the property initializers explicitly, with a fresh symbology object and an empty
        // asset list, so it equals a newly constructed instance.
        return new AquaViewViewerSettings
        {
            Version = CurrentVersion,
            DarkMode = false,
            Basemap = "world-street",
            ShowBuildings = true,
            ShowTerrain = false,
            GraphSelectionMode = false,
            Symbology = AquaViewSymbologySettings.CreateDefault(),
            NetworkAssets = new List<AquaViewNetworkAssetSettings>()
        };
    }

    /// <summary>
    /// Reads the Aqua-View settings file from disk, returning null on any error.
    /// </summary>
    public static AquaViewViewerSettings? ReadData(string path)
    {
        // A missing file returns null without a read; defaults appear only if the caller
        // substitutes them.
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            var json = File.ReadAllText(path);
            AquaViewViewerSettings? settings = JsonSerializer.Deserialize<AquaViewViewerSettings>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // A file holding the JSON literal null still yields default settings here, because
            // Normalize replaces null with CreateDefault.
            return Normalize(settings);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Writes the Aqua-View settings file to disk.
    /// </summary>
    public bool SaveData(string path)
    {
        try
        {
            // For a bare file name GetDirectoryName gives an empty string, so no folder is created
            // and the path resolves against the working directory.
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Normalize returns this same instance after changing it, so the caller's object is
            // corrected and stamped with the new time as well.
            AquaViewViewerSettings settings = Normalize(this) ?? CreateDefault();
            settings.UpdatedAtUtc = DateTime.UtcNow;
            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            });

            File.WriteAllText(path, json);
            return true;
        }
        catch
        {
            // Any exception from directory creation, serialization or the write is discarded and
            // reported as false.
            return false;
        }
    }

    /// <summary>
    /// Normalizes a viewer settings snapshot to the current format.
    /// </summary>
    public static AquaViewViewerSettings Normalize(AquaViewViewerSettings? settings)
    {
        // Only a null argument produces a new object; otherwise the argument itself is modified
        // and returned, never a copy.
        AquaViewViewerSettings normalized = settings ?? CreateDefault();
        normalized.Version = CurrentVersion;
        normalized.Basemap = string.IsNullOrWhiteSpace(normalized.Basemap) ? "world-street" : normalized.Basemap;
        normalized.Symbology = AquaViewSymbologySettings.Normalize(normalized.Symbology);
        normalized.NetworkAssets ??= new List<AquaViewNetworkAssetSettings>();
        // Ids are trimmed, and blank symbol or style strings become null so that a blank value and
        // null are stored the same way; Color, OutlineColor and Enabled are not touched.
        foreach (AquaViewNetworkAssetSettings asset in normalized.NetworkAssets)
        {
            asset.Id = string.IsNullOrWhiteSpace(asset.Id) ? string.Empty : asset.Id.Trim();
            asset.PointSymbol = string.IsNullOrWhiteSpace(asset.PointSymbol) ? null : asset.PointSymbol;
            asset.LineStyle = string.IsNullOrWhiteSpace(asset.LineStyle) ? null : asset.LineStyle;
        }

        // Runs after trimming, so an id of only spaces became empty above and is dropped here;
        // duplicate ids are kept and not merged.
        normalized.NetworkAssets.RemoveAll(asset => string.IsNullOrWhiteSpace(asset.Id));
        return normalized;
    }
}

/// <summary>
/// High-level Aqua-View symbology settings that belong to the viewer rather than the project data files.
/// </summary>
public sealed class AquaViewSymbologySettings
{
    /// <summary>
    /// Every numeric default lies inside the range Normalize clamps to, and every string default
    /// equals the fallback used for a blank value, so a default instance passes through Normalize
    /// unchanged.
    /// </summary>
    public string DisplayMode { get; set; } = "raster";
    public double Opacity { get; set; } = 1.00;
    public string RasterStylePreset { get; set; } = "duotone";
    public double RasterCellSize { get; set; } = 0.0005;
    public double RangeScale { get; set; } = 1.0;
    public string ShallowColor { get; set; } = "#D6EAF8";
    public string DeepColor { get; set; } = "#2E86C1";
    /// <summary>
    /// Null means no value is set and survives Normalize as null; a set value is clamped to 0
    /// through 1,000,000.
    /// </summary>
    public double? DepthScaleMax { get; set; }
    public string OutlineColor { get; set; } = "#7fd9ff";
    public double OutlineWidth { get; set; } = 1.2;
    public double FillOpacity { get; set; } = 1.00;
    public double RasterOpacity { get; set; } = 0.82;
    public string FlowInnerColor { get; set; } = "#99f4ff";
    public string FlowOuterColor { get; set; } = "#0096a6";
    public double FlowOpacity { get; set; } = 1.00;
    public double FlowParticleScale { get; set; } = 1.0;
    public double FlowTrailScale { get; set; } = 1.0;
    public string FlowArrowColor { get; set; } = "#eef2f6";
    public double FlowArrowOpacity { get; set; } = 0.72;
    public double FlowArrowScale { get; set; } = 0.9;
    public int FlowArrowSpacing { get; set; } = 24;
    public bool ShowFlowArrows { get; set; }
    public string FlowAnimationStyle { get; set; } = "preset";
    public double FlowAnimationSpeed { get; set; } = 1.0;
    public double FlowAnimationDensity { get; set; } = 1.15;
    public double FlowAnimationWidth { get; set; } = 0.6;
    public double FlowAnimationLifetime { get; set; } = 1.7;
    public double FlowAnimationOpacity { get; set; } = 0.8;
    public string FlowAnimationInnerColor { get; set; } = "#f8fbff";
    public string FlowAnimationOuterColor { get; set; } = "#d8dde6";
    public bool ShowFlowAnimation { get; set; }
    public string NetworkPrimaryColor { get; set; } = "#1f4f7a";
    public string NetworkSecondaryColor { get; set; } = "#7a8ea3";
    public double NetworkSizeScale { get; set; } = 1.0;
    public bool DepthFilter { get; set; }
    public double DepthFilterValue { get; set; } = 0.1;
    public bool Chaikin { get; set; }
    public int ChaikinIterations { get; set; } = 2;
    public double TerrainExaggeration { get; set; } = 5;
    public bool TerrainTintEnabled { get; set; }
    public bool TerrainHillshadeEnabled { get; set; } = true;
    public string TerrainTintPreset { get; set; } = "muted-engineering";
    public string TerrainTintLowColor { get; set; } = "#587d90";
    public string TerrainTintHighColor { get; set; } = "#d9c29f";

    public static AquaViewSymbologySettings CreateDefault()
    {
        return new AquaViewSymbologySettings();
    }

    /// <summary>
    /// Changes and returns the given instance, or a new default one for null. Doubles go through
    /// the private Clamp: a finite value is forced into range, e.g. RangeScale 3.0 becomes 2.5 and
    /// 0.1 becomes 0.4, while NaN or infinity take the fallback, which equals the property's
    /// default. Colour strings are only checked for blankness and are not parsed.
    /// </summary>
    public static AquaViewSymbologySettings Normalize(AquaViewSymbologySettings? settings)
    {
        AquaViewSymbologySettings normalized = settings ?? CreateDefault();
        normalized.DisplayMode = NormalizeDisplayMode(normalized.DisplayMode);
        normalized.Opacity = Clamp(normalized.Opacity, 0d, 1d, 1d);
        // The null literal selects the nullable Clamp overload, so a NaN or infinite DepthScaleMax
        // becomes null instead of a number.
        normalized.DepthScaleMax = normalized.DepthScaleMax is { } depthScaleMax
            ? Clamp(depthScaleMax, 0d, 1_000_000d, null)
            : null;
        normalized.RasterStylePreset = NormalizeRasterStylePreset(normalized.RasterStylePreset);
        normalized.RasterCellSize = Clamp(normalized.RasterCellSize, 0.000001d, 0.1d, 0.0005d);
        normalized.RangeScale = Clamp(normalized.RangeScale, 0.4d, 2.5d, 1d);
        normalized.ShallowColor = string.IsNullOrWhiteSpace(normalized.ShallowColor) ? "#D6EAF8" : normalized.ShallowColor;
        normalized.DeepColor = string.IsNullOrWhiteSpace(normalized.DeepColor) ? "#2E86C1" : normalized.DeepColor;
        normalized.OutlineColor = string.IsNullOrWhiteSpace(normalized.OutlineColor) ? "#7fd9ff" : normalized.OutlineColor;
        normalized.OutlineWidth = Clamp(normalized.OutlineWidth, 0d, 8d, 1.2d);
        normalized.FillOpacity = Clamp(normalized.FillOpacity, 0d, 1d, 1d);
        normalized.RasterOpacity = Clamp(normalized.RasterOpacity, 0d, 1d, 0.82d);
        normalized.FlowInnerColor = string.IsNullOrWhiteSpace(normalized.FlowInnerColor) ? "#99f4ff" : normalized.FlowInnerColor;
        normalized.FlowOuterColor = string.IsNullOrWhiteSpace(normalized.FlowOuterColor) ? "#0096a6" : normalized.FlowOuterColor;
        normalized.FlowOpacity = Clamp(normalized.FlowOpacity, 0d, 1d, 1d);
        normalized.FlowParticleScale = Clamp(normalized.FlowParticleScale, 0.35d, 5d, 1d);
        normalized.FlowTrailScale = Clamp(normalized.FlowTrailScale, 0.35d, 5d, 1d);
        normalized.FlowArrowColor = string.IsNullOrWhiteSpace(normalized.FlowArrowColor) ? "#eef2f6" : normalized.FlowArrowColor;
        normalized.FlowArrowOpacity = Clamp(normalized.FlowArrowOpacity, 0d, 1d, 0.72d);
        normalized.FlowArrowScale = Clamp(normalized.FlowArrowScale, 0.35d, 5d, 0.9d);
        // Integers cannot be non-finite, so they use Math.Clamp directly: a spacing of 4 becomes 8
        // and 200 becomes 96.
        normalized.FlowArrowSpacing = Math.Clamp(normalized.FlowArrowSpacing, 8, 96);
        normalized.FlowAnimationStyle = NormalizeFlowAnimationStyle(normalized.FlowAnimationStyle);
        normalized.FlowAnimationSpeed = Clamp(normalized.FlowAnimationSpeed, 0.25d, 3d, 1d);
        normalized.FlowAnimationDensity = Clamp(normalized.FlowAnimationDensity, 0.25d, 3d, 1.15d);
        normalized.FlowAnimationWidth = Clamp(normalized.FlowAnimationWidth, 0.35d, 4d, 0.6d);
        normalized.FlowAnimationLifetime = Clamp(normalized.FlowAnimationLifetime, 0.35d, 4d, 1.7d);
        normalized.FlowAnimationOpacity = Clamp(normalized.FlowAnimationOpacity, 0d, 1d, 0.8d);
        normalized.FlowAnimationInnerColor = string.IsNullOrWhiteSpace(normalized.FlowAnimationInnerColor) ? "#f8fbff" : normalized.FlowAnimationInnerColor;
        normalized.FlowAnimationOuterColor = string.IsNullOrWhiteSpace(normalized.FlowAnimationOuterColor) ? "#d8dde6" : normalized.FlowAnimationOuterColor;
        normalized.NetworkPrimaryColor = string.IsNullOrWhiteSpace(normalized.NetworkPrimaryColor) ? "#1f4f7a" : normalized.NetworkPrimaryColor;
        normalized.NetworkSecondaryColor = string.IsNullOrWhiteSpace(normalized.NetworkSecondaryColor) ? "#7a8ea3" : normalized.NetworkSecondaryColor;
        normalized.NetworkSizeScale = Clamp(normalized.NetworkSizeScale, 0.4d, 3d, 1d);
        normalized.DepthFilterValue = Clamp(normalized.DepthFilterValue, 0d, 1d, 0.1d);
        normalized.ChaikinIterations = Math.Clamp(normalized.ChaikinIterations, 0, 8);
        normalized.TerrainExaggeration = Clamp(normalized.TerrainExaggeration, 0.5d, 15d, 5d);
        // Unlike the display mode and the raster preset, the tint preset is not matched against
        // known names; any non-blank value is kept.
        normalized.TerrainTintPreset = string.IsNullOrWhiteSpace(normalized.TerrainTintPreset) ? "muted-engineering" : normalized.TerrainTintPreset;
        normalized.TerrainTintLowColor = string.IsNullOrWhiteSpace(normalized.TerrainTintLowColor) ? "#587d90" : normalized.TerrainTintLowColor;
        normalized.TerrainTintHighColor = string.IsNullOrWhiteSpace(normalized.TerrainTintHighColor) ? "#d9c29f" : normalized.TerrainTintHighColor;
        return normalized;
    }

    /// <summary>
    /// Trims and lower-cases before matching, so " Polygon3D " becomes "polygon3d", while null or
    /// any unrecognised value becomes "raster".
    /// </summary>
    private static string NormalizeDisplayMode(string displayMode)
    {
        string normalized = displayMode?.Trim().ToLowerInvariant() ?? "raster";
        return normalized switch
        {
            "polygon2d" => "polygon2d",
            "polygon3d" => "polygon3d",
            "raster" => "raster",
            _ => "raster"
        };
    }

    /// <summary>
    /// Same pattern as the display mode: case and surrounding spaces are ignored, and an unknown
    /// preset falls back to "duotone".
    /// </summary>
    private static string NormalizeRasterStylePreset(string rasterStylePreset)
    {
        string normalized = rasterStylePreset?.Trim().ToLowerInvariant() ?? "duotone";
        return normalized switch
        {
            "hydraulic-heat" => "hydraulic-heat",
            "cyan-bank-edge" => "cyan-bank-edge",
            "duotone" => "duotone",
            _ => "duotone"
        };
    }

    /// <summary>
    /// Only "custom" survives as an alternative; anything else, including null, yields "preset".
    /// </summary>
    private static string NormalizeFlowAnimationStyle(string? flowAnimationStyle)
    {
        string normalized = flowAnimationStyle?.Trim().ToLowerInvariant() ?? "preset";
        return normalized switch
        {
            "custom" => "custom",
            "preset" => "preset",
            _ => "preset"
        };
    }

    /// <summary>
    /// IsFinite rejects NaN, which Math.Clamp would return unchanged, and both infinities, which it
    /// would pin to a bound.
    /// </summary>
    private static double Clamp(double value, double min, double max, double fallback)
    {
        return double.IsFinite(value) ? Math.Clamp(value, min, max) : fallback;
    }

    /// <summary>
    /// Used where the fallback is a nullable double, so a non-finite input can map to null.
    /// </summary>
    private static double? Clamp(double value, double min, double max, double? fallback)
    {
        return double.IsFinite(value) ? Math.Clamp(value, min, max) : fallback;
    }
}

/// <summary>
/// Per-asset display overrides for imported network layers.
/// </summary>
public sealed class AquaViewNetworkAssetSettings
{
    /// <summary>
    /// A blank id marks an entry that AquaViewViewerSettings.Normalize removes after trimming.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    public string? Color { get; set; }
    public string? OutlineColor { get; set; }
    /// <summary>
    /// Blank PointSymbol and LineStyle values are turned into null by
    /// AquaViewViewerSettings.Normalize, while Color and OutlineColor are kept as read.
    /// </summary>
    public string? PointSymbol { get; set; }
    public string? LineStyle { get; set; }
}
