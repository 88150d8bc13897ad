/*
 * Loads and saves one named scenario's viewer settings, graph settings and manual source paths
 * inside a project state file. LoadScenarioState prefers a scenario already stored in the project
 * file. Otherwise it falls back to the two legacy settings files and merges the legacy scenario
 * into any project state that was read. PersistScenarioState writes the given settings into the
 * current, stored or default project state and saves it. It hands the resulting state back through
 * its out parameter so the caller can pass it in on the next call.
 */
using CyneTra.Core.Info;

namespace CyneTra.AquaView;

public static class AquaViewStandaloneProjectSessionStore
{
    public static AquaViewStandaloneScenarioState? LoadScenarioState(
        string? projectStatePath,
        string? scenarioName,
        string? legacyViewerSettingsPath,
        string? legacyGraphSettingsPath,
        AquaViewStandaloneManualSources? manualSources,
        out AquaViewStandaloneProjectState? projectState)
    {
        // The out value is cleared first so that an early return leaves the caller with no project
        // state.
        projectState = null;
        if (string.IsNullOrWhiteSpace(scenarioName) || string.IsNullOrWhiteSpace(projectStatePath))
        {
            return null;
        }

        projectState = AquaViewStandaloneProjectState.ReadData(projectStatePath);
        var normalizedScenario = CyneTra.Core.Utl.AquaViewProjectPaths.NormalizeScenarioName(scenarioName);
        // The lookup uses the normalized name, which matches the keys that Normalize and
        // GetOrCreateScenario store.
        if (projectState is not null && projectState.Scenarios.TryGetValue(normalizedScenario, out var existing))
        {
            return existing;
        }

        var legacyViewerSettings = AquaViewViewerSettingsStore.ReadData(legacyViewerSettingsPath);
        var legacyGraphSettings = AquaViewStandaloneGraphSettingsStore.ReadData(legacyGraphSettingsPath);
        // Null comes back only when both legacy files are missing or unreadable; either one alone
        // is enough to build a scenario.
        if (legacyViewerSettings is null && legacyGraphSettings is null)
        {
            return null;
        }

        // The legacy scenario is added to any project state read above, so its other scenarios are kept.
        var legacyState = AquaViewStandaloneProjectState.CreateFromLegacy(
            scenarioName,
            legacyViewerSettings,
            legacyGraphSettings,
            manualSources);
        var legacyScenario = legacyState.Scenarios[normalizedScenario];
        if (projectState is null)
        {
            projectState = legacyState;
            return legacyScenario;
        }

        // The scenario was not found above, so this adds a new entry and marks it as last opened;
        // the legacy values then fill it.
        var scenario = projectState.GetOrCreateScenario(scenarioName);
        scenario.ViewerSettings = legacyScenario.ViewerSettings;
        scenario.GraphSettings = legacyScenario.GraphSettings;
        scenario.ManualSources = legacyScenario.ManualSources;
        return scenario;
    }

    public static bool PersistScenarioState(
        string? projectStatePath,
        string? scenarioName,
        AquaViewStandaloneProjectState? currentState,
        AquaViewViewerSettings? viewerSettings,
        StandaloneGraphSettingsData? graphSettings,
        AquaViewStandaloneManualSources? manualSources,
        out AquaViewStandaloneProjectState? projectState)
    {
        projectState = currentState;
        if (string.IsNullOrWhiteSpace(projectStatePath))
        {
            projectState = null;
            return false;
        }

        // A non-null currentState is reused as it stands. Only otherwise is the file read, and a
        // missing or unreadable file yields an empty default state.
        projectState ??= AquaViewStandaloneProjectState.ReadData(projectStatePath) ?? AquaViewStandaloneProjectState.CreateDefault();
        var scenario = projectState.GetOrCreateScenario(scenarioName!);
        scenario.ViewerSettings = AquaViewViewerSettings.Normalize(viewerSettings);
        scenario.GraphSettings = StandaloneGraphSettingsData.Normalize(graphSettings);
        scenario.ManualSources = AquaViewStandaloneManualSources.Normalize(manualSources);
        return projectState.SaveData(projectStatePath);
    }

    public static AquaViewStandaloneManualSources? BuildManualSources(
        string? floodPath,
        string? networkPath,
        string? terrainPath)
    {
        return AquaViewStandaloneManualSources.Normalize(new AquaViewStandaloneManualSources
        {
            Flood = floodPath,
            Network = networkPath,
            Terrain = terrainPath,
        });
    }
}
