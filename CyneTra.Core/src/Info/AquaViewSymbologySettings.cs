/*
 * Holds the display options for flood rendering, flow arrows and animation, network colours and
 * terrain, each with a default; viewer settings embed one instance. Normalize repairs a
 * deserialized or edited instance in place. Known-keyword strings are trimmed, lowercased and
 * collapsed to an allowed value. Doubles are clamped to fixed ranges, with NaN or infinity
 * replaced by the default. Colours left blank fall back to their defaults. CreateDefault and
 * Normalize(null) both return a fresh instance holding only the initializer values.
 */
using System;

namespace CyneTra.Core.Info;

public sealed class AquaViewSymbologySettings
{
    public string DisplayMode { get; set; } = "raster";
    public double Opacity { get; set; } = 1.0;
    /// <summary>
    /// Null is kept as null by Normalize; a set value is clamped to 0–1,000,000, and a non-finite
    /// one becomes null.
    /// </summary>
    public double? DepthScaleMax { get; set; }
    public string RasterStylePreset { get; set; } = "duotone";
    public double RasterCellSize { get; set; } = 0.0005;
    public double RangeScale { get; set; } = 1.0;
    public string ShallowColor { get; set; } = "#D6EAF8";
    public string DeepColor { get; set; } = "#2E86C1";
    public string OutlineColor { get; set; } = "#7fd9ff";
    public double OutlineWidth { get; set; } = 1.2;
    public double FillOpacity { get; set; } = 1.0;
    public double RasterOpacity { get; set; } = 0.82;
    public string FlowInnerColor { get; set; } = "#99f4ff";
    public string FlowOuterColor { get; set; } = "#0096a6";
    public double FlowOpacity { get; set; } = 1.0;
    public double FlowParticleScale { get; set; } = 1.0;
    public double FlowTrailScale { get; set; } = 1.0;
    public string FlowArrowColor { get; set; } = "#eef2f6";
    public double FlowArrowOpacity { get; set; } = 0.72;
    public double FlowArrowScale { get; set; } = 0.9;
    public int FlowArrowSpacing { get; set; } = 24;
    public string FlowAnimationStyle { get; set; } = "preset";
    public double FlowAnimationSpeed { get; set; } = 1.0;
    public double FlowAnimationDensity { get; set; } = 1.15;
    public double FlowAnimationWidth { get; set; } = 0.6;
    public double FlowAnimationLifetime { get; set; } = 1.7;
    public double FlowAnimationOpacity { get; set; } = 0.8;
    public string FlowAnimationInnerColor { get; set; } = "#f8fbff";
    public string FlowAnimationOuterColor { get; set; } = "#d8dde6";
    public string NetworkPrimaryColor { get; set; } = "#1f4f7a";
    public string NetworkSecondaryColor { get; set; } = "#7a8ea3";
    public double NetworkSizeScale { get; set; } = 1.0;
    public bool DepthFilter { get; set; }
    public double DepthFilterValue { get; set; } = 0.1;
    public bool Chaikin { get; set; }
    public int ChaikinIterations { get; set; } = 2;
    public double TerrainExaggeration { get; set; } = 5.0;
    public bool TerrainHillshadeEnabled { get; set; } = true;
    public bool TerrainTintEnabled { get; set; }
    public string TerrainTintPreset { get; set; } = "muted-engineering";
    public string TerrainTintLowColor { get; set; } = "#587d90";
    public string TerrainTintHighColor { get; set; } = "#d9c29f";
    public bool ShowFlowArrows { get; set; }
    public bool ShowFlowAnimation { get; set; }

    public static AquaViewSymbologySettings CreateDefault()
    {
        return new AquaViewSymbologySettings();
    }

    /// <summary>
    /// Changes and returns the instance passed in rather than a copy, so the caller's object is
    /// altered; only a null argument gets a new instance. Booleans pass through untouched.
    /// TerrainTintPreset is only defaulted when blank and is not checked against a list of presets.
    /// </summary>
    public static AquaViewSymbologySettings Normalize(AquaViewSymbologySettings settings)
    {
        var normalized = settings ?? CreateDefault();
        normalized.DisplayMode = NormalizeDisplayMode(normalized.DisplayMode);
        normalized.Opacity = Clamp(normalized.Opacity, 0.0, 1.0, 1.0);
        // A null fallback selects the nullable Clamp overload, because null cannot convert to
        // double; that lets NaN become null instead of a number.
        normalized.DepthScaleMax = normalized.DepthScaleMax.HasValue
            ? Clamp(normalized.DepthScaleMax.Value, 0.0, 1000000.0, null)
            : null;
        normalized.RasterStylePreset = NormalizeRasterStylePreset(normalized.RasterStylePreset);
        // The positive lower bound keeps the cell size non-zero: 0 or -5 become 0.000001, 1
        // becomes 0.1, and NaN becomes 0.0005.
        normalized.RasterCellSize = Clamp(normalized.RasterCellSize, 0.000001, 0.1, 0.0005);
        // E.g. 3.0 becomes 2.5 and 0.1 becomes 0.4; an in-range 1.7 is kept.
        normalized.RangeScale = Clamp(normalized.RangeScale, 0.4, 2.5, 1.0);
        // Colour strings are checked only for blankness, not format, so any non-blank text is kept
        // as given.
        normalized.ShallowColor = string.IsNullOrWhiteSpace(normalized.ShallowColor) ? "#D6EAF8" : normalized.ShallowColor;
        normalized.DeepColor = string.IsNullOrWhiteSpace(normalized.DeepColor) ? "#2E86C1" : normalized.DeepColor;
        normalized.OutlineColor = string.IsNullOrWhiteSpace(normalized.OutlineColor) ? "#7fd9ff" : normalized.OutlineColor;
        normalized.OutlineWidth = Clamp(normalized.OutlineWidth, 0.0, 8.0, 1.2);
        normalized.FillOpacity = Clamp(normalized.FillOpacity, 0.0, 1.0, 1.0);
        normalized.RasterOpacity = Clamp(normalized.RasterOpacity, 0.0, 1.0, 0.82);
        normalized.FlowInnerColor = string.IsNullOrWhiteSpace(normalized.FlowInnerColor) ? "#99f4ff" : normalized.FlowInnerColor;
        normalized.FlowOuterColor = string.IsNullOrWhiteSpace(normalized.FlowOuterColor) ? "#0096a6" : normalized.FlowOuterColor;
        normalized.FlowOpacity = Clamp(normalized.FlowOpacity, 0.0, 1.0, 1.0);
        normalized.FlowParticleScale = Clamp(normalized.FlowParticleScale, 0.35, 5.0, 1.0);
        normalized.FlowTrailScale = Clamp(normalized.FlowTrailScale, 0.35, 5.0, 1.0);
        normalized.FlowArrowColor = string.IsNullOrWhiteSpace(normalized.FlowArrowColor) ? "#eef2f6" : normalized.FlowArrowColor;
        normalized.FlowArrowOpacity = Clamp(normalized.FlowArrowOpacity, 0.0, 1.0, 0.72);
        normalized.FlowArrowScale = Clamp(normalized.FlowArrowScale, 0.35, 5.0, 0.9);
        // Integers cannot be NaN or infinite, so Math.Clamp is used directly: 4 becomes 8 and 200
        // becomes 96.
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
        // Clamped to 0–8 whether or not Chaikin is switched on, so a stored count survives
        // toggling.
        normalized.ChaikinIterations = Math.Clamp(normalized.ChaikinIterations, 0, 8);
        // E.g. 0.1 becomes 0.5, 20 becomes 15, and infinity becomes the default 5.0 rather than
        // 15.
        normalized.TerrainExaggeration = Clamp(normalized.TerrainExaggeration, 0.5, 15.0, 5.0);
        normalized.TerrainTintPreset = string.IsNullOrWhiteSpace(normalized.TerrainTintPreset) ? "muted-engineering" : normalized.TerrainTintPreset;
        normalized.TerrainTintLowColor = string.IsNullOrWhiteSpace(normalized.TerrainTintLowColor) ? "#587d90" : normalized.TerrainTintLowColor;
        normalized.TerrainTintHighColor = string.IsNullOrWhiteSpace(normalized.TerrainTintHighColor) ? "#d9c29f" : normalized.TerrainTintHighColor;
        return normalized;
    }

    /// <summary>
    /// Matching ignores case and surrounding spaces, so " Polygon3D " gives "polygon3d"; null or
    /// any unknown text gives "raster".
    /// </summary>
    private static string NormalizeDisplayMode(string displayMode)
    {
        return displayMode?.Trim().ToLowerInvariant() switch
        {
            "polygon2d" => "polygon2d",
            "polygon3d" => "polygon3d",
            "raster" => "raster",
            _ => "raster"
        };
    }

    /// <summary>
    /// The result is always one of three presets; null, blank or unrecognised input gives
    /// "duotone".
    /// </summary>
    private static string NormalizeRasterStylePreset(string rasterStylePreset)
    {
        return rasterStylePreset?.Trim().ToLowerInvariant() switch
        {
            "hydraulic-heat" => "hydraulic-heat",
            "cyan-bank-edge" => "cyan-bank-edge",
            "duotone" => "duotone",
            _ => "duotone"
        };
    }

    /// <summary>
    /// Only "custom" is kept as custom; null, blank or any other text gives "preset".
    /// </summary>
    private static string NormalizeFlowAnimationStyle(string flowAnimationStyle)
    {
        return flowAnimationStyle?.Trim().ToLowerInvariant() switch
        {
            "custom" => "custom",
            "preset" => "preset",
            _ => "preset"
        };
    }

    /// <summary>
    /// Non-finite input returns the fallback instead of a bound: for OutlineWidth, +∞ gives 1.2,
    /// not the maximum 8.0, and NaN also gives 1.2.
    /// </summary>
    private static double Clamp(double value, double min, double max, double fallback)
    {
        return double.IsFinite(value) ? Math.Clamp(value, min, max) : fallback;
    }

    /// <summary>
    /// Same rule as the overload above, but the fallback may be null; it is picked whenever the
    /// fallback argument is typed double? or is the literal null.
    /// </summary>
    private static double? Clamp(double value, double min, double max, double? fallback)
    {
        return double.IsFinite(value) ? Math.Clamp(value, min, max) : fallback;
    }
}
