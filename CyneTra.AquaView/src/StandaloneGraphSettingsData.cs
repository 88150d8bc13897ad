/*
 * Holds graph display options, whose default parameter is 'Depth' and default time label mode is
 * 'elapsed'.
 */
namespace CyneTra.AquaView;

public sealed class StandaloneGraphSettingsData
{
    public bool AbsoluteValue { get; set; }
    public bool ShowZeroLevel { get; set; }
    public double? XMin { get; set; }
    public double? XMax { get; set; }
    public double? YMin { get; set; }
    public double? YMax { get; set; }
    public string Parameter { get; set; } = "Depth";
    public string TimeLabelMode { get; set; } = "elapsed";

    public static StandaloneGraphSettingsData CreateDefault() => new();

    /// <summary>
    /// Trims the two strings on the given instance itself rather than on a copy, and restores their
    /// defaults when they are null. Null input gives a fresh default.
    /// </summary>
    public static StandaloneGraphSettingsData Normalize(StandaloneGraphSettingsData? settings)
    {
        settings ??= CreateDefault();
        settings.Parameter = settings.Parameter?.Trim() ?? "Depth";
        settings.TimeLabelMode = settings.TimeLabelMode?.Trim() ?? "elapsed";
        return settings;
    }
}
