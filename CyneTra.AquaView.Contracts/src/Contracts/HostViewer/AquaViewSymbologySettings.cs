/*
 * Holds display styling for flood, flow, network and terrain layers, with a default on each
 * property, and repairs partial or out-of-range input in Normalize. Normalize works in place. It
 * turns string choices into known values and replaces blank colours with their defaults. It clamps
 * numbers to fixed ranges and uses defaults for NaN or infinity. It then returns the same object.
 * The private Clamp overloads and the three string matchers do this per-field work, and the order
 * of steps matters for the wall scale and the terrain tint range.
 */
using System.Text.Json.Serialization;

namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed class AquaViewSymbologySettings
{
    /// <summary>
    /// Null until a wall scale is set explicitly; while it is null, WallElevationScale reads
    /// through to HydraulicElevationScale.
    /// </summary>
    private double? _wallElevationScale;

    /// <summary>Map-display polygon mode for Flood Viewer web output layers: "polygon2d", "polygon3d", or "raster".</summary>
    public string DisplayMode { get; set; } = "raster";
    public double Opacity { get; set; } = 1.0;

    public string RasterStylePreset { get; set; } = "duotone";
    public double RasterCellSize { get; set; } = 0.0005;
    public double RangeScale { get; set; } = 1.0;
    public double? DepthScaleMax { get; set; }
    public string ShallowColor { get; set; } = "#D6EAF8";
    public string DeepColor { get; set; } = "#2E86C1";

    public string OutlineColor { get; set; } = "#7fd9ff";
    public double OutlineWidth { get; set; } = 1.2;
    public double FillOpacity { get; set; } = 1.0;
    public double RasterOpacity { get; set; } = 0.82;
    public double Flood3dExtrusionScale { get; set; } = 37.5;
    public double HydraulicElevationScale { get; set; } = 1.0;
    /// <summary>
    /// Reading gives the explicit wall scale if one was set, else the current hydraulic scale, so
    /// changing the hydraulic scale also moves an unset wall scale.
    /// </summary>
    public double WallElevationScale
    {
        get => _wallElevationScale ?? HydraulicElevationScale;
        set => _wallElevationScale = value;
    }

    public string FlowInnerColor { get; set; } = "#99f4ff";
    public string FlowOuterColor { get; set; } = "#0096a6";
    public double FlowOpacity { get; set; } = 1.0;
    public double FlowParticleScale { get; set; } = 1.0;
    public double FlowTrailScale { get; set; } = 1.0;

    public string FlowArrowColor { get; set; } = "#eef2f6";
    public double FlowArrowOpacity { get; set; } = 0.72;
    public double FlowArrowScale { get; set; } = 0.90;
    public int FlowArrowSpacing { get; set; } = 24;

    public string FlowAnimationStyle { get; set; } = "preset";
    public double FlowAnimationSpeed { get; set; } = 1.0;
    public double FlowAnimationDensity { get; set; } = 1.15;
    public double FlowAnimationWidth { get; set; } = 0.6;
    public double FlowAnimationLifetime { get; set; } = 1.7;
    public double FlowAnimationOpacity { get; set; } = 0.8;
    public string FlowAnimationInnerColor { get; set; } = "#f8fbff";
    public string FlowAnimationOuterColor { get; set; } = "#d8dde6";

    public bool ShowFlowArrows { get; set; }
    public bool ShowFlowAnimation { get; set; }

    public string NetworkPrimaryColor { get; set; } = "#1f4f7a";
    public string NetworkSecondaryColor { get; set; } = "#7a8ea3";
    public double NetworkSizeScale { get; set; } = 1.0;

    public double DepthFilterValue { get; set; } = 0.1;
    public int ChaikinIterations { get; set; } = 2;
    public double TerrainExaggeration { get; set; } = 5.0;
    public bool TerrainHillshadeEnabled { get; set; } = true;
    public bool TerrainTintEnabled { get; set; }
    public string TerrainTintPreset { get; set; } = "muted-engineering";
    public string TerrainTintLowColor { get; set; } = "#587d90";
    public string TerrainTintHighColor { get; set; } = "#d9c29f";
    public double TerrainTintRangeScale { get; set; } = 1.0;
    public double TerrainTintLowValue { get; set; }
    public double TerrainTintHighValue { get; set; } = 1.0;
    public double TerrainTintOpacity { get; set; } = 0.58;
    public bool DepthFilter { get; set; }
    public bool Chaikin { get; set; }

    /// <summary>
    /// Every initializer default already lies inside the ranges and choices that Normalize
    /// enforces, so the result needs no normalizing.
    /// </summary>
    public static AquaViewSymbologySettings CreateDefault() => new();

    /// <summary>
    /// A null argument is replaced by a fresh default instance; otherwise the passed object itself
    /// is modified and returned, so any caller holding it sees the changes.
    /// </summary>
    public static AquaViewSymbologySettings Normalize(AquaViewSymbologySettings settings)
    {
        var normalized = settings ?? CreateDefault();
        normalized.DisplayMode = NormalizeDisplayMode(normalized.DisplayMode);
        normalized.Opacity = Clamp(normalized.Opacity, 0.0, 1.0, 1.0);
        // Null stays null, and a non-finite maximum also becomes null; a finite one is clamped,
        // e.g. -5 becomes 0 and 2e6 becomes 1000000.
        normalized.DepthScaleMax = normalized.DepthScaleMax is { } max
            ? Clamp(max, 0.0, 1000000.0, default(double?))
            : null;
        normalized.RasterStylePreset = NormalizeRasterStylePreset(normalized.RasterStylePreset);
        // E.g. a cell size of 0 becomes 0.000001, 0.5 becomes 0.1, and NaN becomes the default
        // 0.0005.
        normalized.RasterCellSize = Clamp(normalized.RasterCellSize, 0.000001, 0.1, 0.0005);
        normalized.RangeScale = Clamp(normalized.RangeScale, 0.4, 2.5, 1.0);
        // Colour strings are only checked for being blank: null, empty or whitespace takes the
        // default, and any other text is kept exactly as given.
        normalized.ShallowColor = string.IsNullOrWhiteSpace(normalized.ShallowColor) ? "#D6EAF8" : normalized.ShallowColor;
        normalized.DeepColor = string.IsNullOrWhiteSpace(normalized.DeepColor) ? "#2E86C1" : normalized.DeepColor;
        normalized.OutlineColor = string.IsNullOrWhiteSpace(normalized.OutlineColor) ? "#7fd9ff" : normalized.OutlineColor;
        normalized.OutlineWidth = Clamp(normalized.OutlineWidth, 0.0, 8.0, 1.2);
        normalized.FillOpacity = Clamp(normalized.FillOpacity, 0.0, 1.0, 1.0);
        normalized.RasterOpacity = Clamp(normalized.RasterOpacity, 0.0, 1.0, 0.82);
        normalized.Flood3dExtrusionScale = Clamp(normalized.Flood3dExtrusionScale, 1.0, 100.0, 37.5);
        // The hydraulic scale is clamped before the wall scale is read, so an unset wall scale
        // inherits the clamped value: hydraulic 12 becomes 10, and the wall scale then reads 10 as
        // well.
        normalized.HydraulicElevationScale = Clamp(normalized.HydraulicElevationScale, 0.1, 10.0, 1.0);
        // Assigning through the setter stores a value in the backing field, so after normalizing
        // the wall scale no longer follows later changes to the hydraulic scale.
        normalized.WallElevationScale = Clamp(normalized.WallElevationScale, 0.1, 10.0, 1.0);
        normalized.FlowInnerColor = string.IsNullOrWhiteSpace(normalized.FlowInnerColor) ? "#99f4ff" : normalized.FlowInnerColor;
        normalized.FlowOuterColor = string.IsNullOrWhiteSpace(normalized.FlowOuterColor) ? "#0096a6" : normalized.FlowOuterColor;
        normalized.FlowOpacity = Clamp(normalized.FlowOpacity, 0.0, 1.0, 1.0);
        normalized.FlowParticleScale = Clamp(normalized.FlowParticleScale, 0.35, 5.0, 1.0);
        normalized.FlowTrailScale = Clamp(normalized.FlowTrailScale, 0.35, 5.0, 1.0);
        normalized.FlowArrowColor = string.IsNullOrWhiteSpace(normalized.FlowArrowColor) ? "#eef2f6" : normalized.FlowArrowColor;
        normalized.FlowArrowOpacity = Clamp(normalized.FlowArrowOpacity, 0.0, 1.0, 0.72);
        normalized.FlowArrowScale = Clamp(normalized.FlowArrowScale, 0.35, 5.0, 0.90);
        // An int has no non-finite case, so plain Math.Clamp is enough here; e.g. a spacing of 4
        // becomes 8 and 200 becomes 96.
        normalized.FlowArrowSpacing = Math.Clamp(normalized.FlowArrowSpacing, 8, 96);
        normalized.FlowAnimationStyle = NormalizeFlowAnimationStyle(normalized.FlowAnimationStyle);
        normalized.FlowAnimationSpeed = Clamp(normalized.FlowAnimationSpeed, 0.25, 3.0, 1.0);
        normalized.FlowAnimationDensity = Clamp(normalized.FlowAnimationDensity, 0.25, 3.0, 1.15);
        normalized.FlowAnimationWidth = Clamp(normalized.FlowAnimationWidth, 0.35, 4.0, 0.6);
        normalized.FlowAnimationLifetime = Clamp(normalized.FlowAnimationLifetime, 0.35, 4.0, 1.7);
        normalized.FlowAnimationOpacity = Clamp(normalized.FlowAnimationOpacity, 0.0, 1.0, 0.8);
        normalized.FlowAnimationInnerColor = string.IsNullOrWhiteSpace(normalized.FlowAnimationInnerColor) ? "#f8fbff" : normalized.FlowAnimationInnerColor;
        normalized.FlowAnimationOuterColor = string.IsNullOrWhiteSpace(normalized.FlowAnimationOuterColor) ? "#d8dde6" : normalized.FlowAnimationOuterColor;
        normalized.NetworkPrimaryColor = string.IsNullOrWhiteSpace(normalized.NetworkPrimaryColor) ? "#1f4f7a" : normalized.NetworkPrimaryColor;
        normalized.NetworkSecondaryColor = string.IsNullOrWhiteSpace(normalized.NetworkSecondaryColor) ? "#7a8ea3" : normalized.NetworkSecondaryColor;
        normalized.NetworkSizeScale = Clamp(normalized.NetworkSizeScale, 0.4, 3.0, 1.0);
        normalized.DepthFilterValue = Clamp(normalized.DepthFilterValue, 0.0, 1.0, 0.1);
        // The iteration count is held to 0..8, so a negative count becomes 0 and 20 becomes 8.
        normalized.ChaikinIterations = Math.Clamp(normalized.ChaikinIterations, 0, 8);
        normalized.TerrainExaggeration = Clamp(normalized.TerrainExaggeration, 0.5, 15.0, 5.0);
        // Unlike the raster style preset, the terrain tint preset is not matched against a list:
        // any non-blank name is kept.
        normalized.TerrainTintPreset = string.IsNullOrWhiteSpace(normalized.TerrainTintPreset) ? "muted-engineering" : normalized.TerrainTintPreset;
        normalized.TerrainTintLowColor = string.IsNullOrWhiteSpace(normalized.TerrainTintLowColor) ? "#587d90" : normalized.TerrainTintLowColor;
        normalized.TerrainTintHighColor = string.IsNullOrWhiteSpace(normalized.TerrainTintHighColor) ? "#d9c29f" : normalized.TerrainTintHighColor;
        normalized.TerrainTintRangeScale = Clamp(normalized.TerrainTintRangeScale, 0.4, 10.0, 1.0);
        normalized.TerrainTintLowValue = Clamp(normalized.TerrainTintLowValue, 0.0, 1.0, 0.0);
        normalized.TerrainTintHighValue = Clamp(normalized.TerrainTintHighValue, 0.0, 1.0, 1.0);
        // Both ends are clamped before this swap, so the pair always ends up ordered within 0..1;
        // e.g. low 1.5 and high -0.3 become 1.0 and 0.0, then swap to 0.0 and 1.0.
        if (normalized.TerrainTintLowValue > normalized.TerrainTintHighValue)
        {
            (normalized.TerrainTintLowValue, normalized.TerrainTintHighValue) =
                (normalized.TerrainTintHighValue, normalized.TerrainTintLowValue);
        }
        normalized.TerrainTintOpacity = Clamp(normalized.TerrainTintOpacity, 0.0, 1.0, 0.58);
        return normalized;
    }

    /// <summary>
    /// Input is trimmed and lower-cased before matching, so " Polygon3D " yields "polygon3d"; null
    /// or any unrecognised value yields "raster".
    /// </summary>
    private static string NormalizeDisplayMode(string displayMode) =>
        displayMode?.Trim().ToLowerInvariant() switch
        {
            "polygon2d" => "polygon2d",
            "polygon3d" => "polygon3d",
            "raster" => "raster",
            _ => "raster",
        };

    /// <summary>
    /// Matched the same way as the display mode; null or unknown names fall back to "duotone".
    /// </summary>
    private static string NormalizeRasterStylePreset(string rasterStylePreset) =>
        rasterStylePreset?.Trim().ToLowerInvariant() switch
        {
            "hydraulic-heat" => "hydraulic-heat",
            "cyan-bank-edge" => "cyan-bank-edge",
            "duotone" => "duotone",
            _ => "duotone",
        };

    /// <summary>
    /// Only "custom" and "preset" survive after trimming and lower-casing; anything else, including
    /// null, becomes "preset".
    /// </summary>
    private static string NormalizeFlowAnimationStyle(string flowAnimationStyle) =>
        flowAnimationStyle?.Trim().ToLowerInvariant() switch
        {
            "custom" => "custom",
            "preset" => "preset",
            _ => "preset",
        };

    /// <summary>
    /// NaN and infinities skip clamping and take the fallback, because Math.Clamp would pass NaN
    /// through unchanged and would pin infinity to a bound. For Opacity, NaN becomes 1.0, 1.7
    /// clamps to 1.0 and -0.2 clamps to 0.0.
    /// </summary>
    private static double Clamp(double value, double min, double max, double fallback) =>
        double.IsFinite(value) ? Math.Clamp(value, min, max) : fallback;

    /// <summary>
    /// This overload lets DepthScaleMax fall back to null instead of a number; it is chosen because
    /// the fallback argument there is typed double?.
    /// </summary>
    private static double? Clamp(double value, double min, double max, double? fallback) =>
        double.IsFinite(value) ? Math.Clamp(value, min, max) : fallback;
}
