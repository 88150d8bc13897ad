/*
 * Holds persisted graph display options, and repairs the two string fields after loading; the
 * nullable axis limits and the flags pass through Normalize untouched.
 */
namespace CyneTra.AquaView;

using System.Text.Json;

internal sealed class StandaloneGraphSettingsData
{
    public string Parameter { get; set; } = "Depth";
    public bool AbsoluteValue { get; set; }
    public bool ShowZeroLevel { get; set; }
    public string TimeLabelMode { get; set; } = "elapsed";
    public double? XMin { get; set; }
    public double? XMax { get; set; }
    public double? YMin { get; set; }
    public double? YMax { get; set; }

    public static StandaloneGraphSettingsData CreateDefault()
    {
        return new StandaloneGraphSettingsData();
    }

    /// <summary>
    /// Mutates and returns the passed instance, or a new default one for null. A null string
    /// reverts to its default, but a blank one trims to empty and stays empty.
    /// </summary>
    public static StandaloneGraphSettingsData Normalize(StandaloneGraphSettingsData? settings)
    {
        settings ??= CreateDefault();
        settings.Parameter = settings.Parameter?.Trim() ?? "Depth";
        settings.TimeLabelMode = settings.TimeLabelMode?.Trim() ?? "elapsed";
        return settings;
    }
}
