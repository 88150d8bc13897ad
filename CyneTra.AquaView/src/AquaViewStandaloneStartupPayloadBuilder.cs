/*
 * Builds the anonymous objects the start screen and Data panel receive: recent-item labels and
 * payloads, the manual-session draft, summaries of flood, project and scenario sources, and the
 * frame with the deepest water. The summaries all go through Summary into the { entries: [{ label,
 * value }] } shape. Numbers and dates are formatted with the invariant culture, so separators do
 * not follow the user's locale. The methods share no state and can be called in any order.
 */
using System.Globalization;
using CyneTra.AquaView.Contracts.HostViewer;

namespace CyneTra.AquaView;

/// <summary>
/// Builds the start screen payloads (recents, manual-session draft) and the source summaries the
/// Data panel shows, in the { entries: [{ label, value }] } form the network summary uses.
/// </summary>
internal static class AquaViewStandaloneStartupPayloadBuilder
{
    public static string BuildProjectRecentLabel(string selectedFolder, string scenarioName)
    {
        // Trailing separators are trimmed first because GetFileName returns an empty string for a
        // path ending in a separator; "C:\Data\Run\" gives "Run".
        var folderName = Path.GetFileName(Path.GetFullPath(selectedFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        // For example, "Run - Base"; a blank scenario name gives just "Run".
        return string.IsNullOrWhiteSpace(scenarioName) ? folderName : $"{folderName} - {scenarioName}";
    }

    public static object BuildFloodSourceSummary(AquaViewStandaloneModel model)
    {
        // A missing mesh or frame list counts as zero rather than throwing.
        var meshCount = model.Mesh?.MeshIds?.Length ?? 0;
        var frameCount = model.Frames?.Count ?? 0;
        // Frames prefers Metadata.TotalFrames when it is positive and falls back to the loaded
        // frame count; max depth keeps up to three decimals, so 2.5 shows as "2.5".
        return Summary(
            ("Format", model.Format ?? string.Empty),
            ("Cells", Integer(meshCount)),
            ("Frames", Integer(model.Metadata?.TotalFrames > 0 ? model.Metadata.TotalFrames : frameCount)),
            ("Max depth", (model.Metadata?.GlobalMaxDepth ?? 0f).ToString("0.###", CultureInfo.InvariantCulture)));
    }

    public static object BuildProjectSourceSummary(string selectedFolderPath, string projectFolder, string aquaViewRoot)
        => Summary(
            ("Selected", selectedFolderPath),
            ("Project", projectFolder),
            ("AquaView folder", aquaViewRoot));

    public static object BuildScenarioSourceSummary(string scenarioRoot, AquaViewScenarioManifest manifest)
        => Summary(
            ("Scenario", manifest.ScenarioName),
            ("Folder", scenarioRoot),
            ("Flood data", manifest.FloodDataFile),
            ("Network", manifest.NetworkFile),
            ("Updated", manifest.UpdatedAtUtc.ToString("yyyy-MM-dd HH:mm 'UTC'", CultureInfo.InvariantCulture)));

    /// <summary>
    /// The frame holding the deepest finite depth, so the page can open on the worst flooding; frame
    /// 0 and FoundWetFrame false when no cell is ever wet.
    /// </summary>
    public static AquaViewStartupFramePayload BuildWorstFramePayload(AquaViewStandaloneModel document)
    {
        // Starting from depth 0 means zero or negative depths never win, so a dry run keeps frame
        // 0 and reports no wet frame.
        var worstFrame = 0;
        var worstDepth = 0f;
        var frames = document.Frames ?? new List<AquaViewStandaloneFrame>();
        for (var index = 0; index < frames.Count; index++)
        {
            foreach (var depth in frames[index].Depths ?? [])
            {
                // NaN and infinite depths are skipped; the strict comparison keeps the earliest
                // frame when two frames tie.
                if (float.IsFinite(depth) && depth > worstDepth)
                {
                    worstDepth = depth;
                    worstFrame = index;
                }
            }
        }

        return new AquaViewStartupFramePayload(worstFrame, worstDepth > 0f);
    }

    /// <summary>
    /// Project-folder entries send the selected folder as path, and all other entries send the
    /// flood file path.
    /// </summary>
    public static object BuildStartupRecentPayload(StandaloneRecentItem item)
        => new
        {
            id = item.Id,
            entryType = item.EntryType == StandaloneRecentEntryType.ProjectFolder ? "projectFolder" : "manualSession",
            label = item.DisplayLabel,
            path = item.EntryType == StandaloneRecentEntryType.ProjectFolder ? item.SelectedFolderPath : item.FloodPath,
            scenarioName = item.ScenarioName,
            networkPath = item.NetworkPath,
            terrainPath = item.TerrainPath,
            lastOpenedUtc = item.LastOpenedUtc,
        };

    /// <summary>
    /// The manual session can start once a flood file is drafted.
    /// </summary>
    public static object BuildStartupManualDraftPayload(
        string? floodPath,
        object? floodSummary,
        string? networkPath,
        object? networkSummary,
        string? terrainPath,
        object? terrainSummary)
        => new
        {
            flood = new { path = floodPath ?? string.Empty, summary = floodSummary },
            network = new { path = networkPath ?? string.Empty, summary = networkSummary },
            terrain = new { path = terrainPath ?? string.Empty, summary = terrainSummary },
            canStart = !string.IsNullOrWhiteSpace(floodPath),
        };

    private static object Summary(params (string Label, string Value)[] entries)
        => new { entries = entries.Select(entry => new { label = entry.Label, value = entry.Value }).ToArray() };

    /// <summary>
    /// "N0" adds group separators and no decimals, so 12345 becomes "12,345".
    /// </summary>
    private static string Integer(int value) => value.ToString("N0", CultureInfo.InvariantCulture);
}
