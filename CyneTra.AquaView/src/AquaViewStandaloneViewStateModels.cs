/*
 * Defines the project state that is stored as JSON: a version number, a last-opened scenario name
 * and a map from scenario name to that scenario's settings and manual source paths. ReadData and
 * SaveData both pass the state through Normalize. Normalize rebuilds the map under normalized,
 * case-ignoring names, normalizes each scenario and drops a last-opened name that no scenario
 * matches. GetOrCreateScenario is the shared way to fetch or add a scenario and mark it as last
 * opened.
 */
using System.Text.Json;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

namespace CyneTra.AquaView;

public sealed class AquaViewStandaloneProjectState
{
    /// <summary>
    /// Normalize stamps this value on every state it returns, so a saved file carries it whatever
    /// version was read.
    /// </summary>
    public const int CurrentVersion = 1;

    public int Version { get; set; } = CurrentVersion;

    public string? LastOpenedScenario { get; set; }

    /// <summary>
    /// Normalize rebuilds this map with the same case-ignoring comparer, so 'Main' and 'main' share
    /// one entry.
    /// </summary>
    public Dictionary<string, AquaViewStandaloneScenarioState> Scenarios { get; set; }
        = new(StringComparer.OrdinalIgnoreCase);

    public static AquaViewStandaloneProjectState CreateDefault()
    {
        return new AquaViewStandaloneProjectState();
    }

    /// <summary>
    /// Graph settings given as null become defaults here, while
    /// AquaViewStandaloneScenarioState.Normalize would leave them null.
    /// </summary>
    public static AquaViewStandaloneProjectState CreateFromLegacy(
        string scenarioName,
        AquaViewViewerSettings? viewerSettings,
        StandaloneGraphSettingsData? graphSettings,
        AquaViewStandaloneManualSources? manualSources = null)
    {
        var state = CreateDefault();
        var normalizedScenario = AquaViewProjectPaths.NormalizeScenarioName(scenarioName);
        state.LastOpenedScenario = normalizedScenario;
        state.Scenarios[normalizedScenario] = new AquaViewStandaloneScenarioState
        {
            ViewerSettings = AquaViewViewerSettings.Normalize(viewerSettings),
            GraphSettings = StandaloneGraphSettingsData.Normalize(graphSettings),
            ManualSources = AquaViewStandaloneManualSources.Normalize(manualSources),
        };
        return state;
    }

    public static AquaViewStandaloneProjectState? ReadData(string path)
    {
        // A missing file and any read or parse failure both give null, so callers fall back the
        // same way in either case.
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            var json = File.ReadAllText(path);
            // Names are matched ignoring case, so the camel-case names written by SaveData read
            // back into these properties.
            var state = JsonSerializer.Deserialize<AquaViewStandaloneProjectState>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
            return Normalize(state);
        }
        catch
        {
            return null;
        }
    }

    public bool SaveData(string path)
    {
        try
        {
            var directory = Path.GetDirectoryName(path);
            // Missing parent folders are created. A bare file name has no directory part and is
            // written relative to the working directory.
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Normalize works on this instance and replaces its Scenarios map, so saving also
            // changes the live object.
            var normalized = Normalize(this);
            var json = JsonSerializer.Serialize(normalized, new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            });
            File.WriteAllText(path, json);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public AquaViewStandaloneScenarioState GetOrCreateScenario(string scenarioName)
    {
        var normalizedScenario = AquaViewProjectPaths.NormalizeScenarioName(scenarioName);
        if (!Scenarios.TryGetValue(normalizedScenario, out var scenario))
        {
            scenario = new AquaViewStandaloneScenarioState();
            Scenarios[normalizedScenario] = scenario;
        }

        // Each call marks the scenario as last opened, even when it only fetches an existing one.
        LastOpenedScenario = normalizedScenario;
        return scenario;
    }

    public static AquaViewStandaloneProjectState Normalize(AquaViewStandaloneProjectState? state)
    {
        var normalized = state ?? CreateDefault();
        normalized.Version = CurrentVersion;
        var scenarios = new Dictionary<string, AquaViewStandaloneScenarioState>(StringComparer.OrdinalIgnoreCase);
        // A null map from JSON is treated as empty. When two names normalize to the same key, the
        // later entry wins.
        foreach (var (name, scenarioState) in normalized.Scenarios ?? new Dictionary<string, AquaViewStandaloneScenarioState>())
        {
            var normalizedName = AquaViewProjectPaths.NormalizeScenarioName(name);
            scenarios[normalizedName] = AquaViewStandaloneScenarioState.Normalize(scenarioState);
        }

        normalized.Scenarios = scenarios;
        normalized.LastOpenedScenario = string.IsNullOrWhiteSpace(normalized.LastOpenedScenario)
            ? null
            : AquaViewProjectPaths.NormalizeScenarioName(normalized.LastOpenedScenario);

        // A last-opened name with no matching scenario is cleared, so a non-null value always
        // indexes Scenarios.
        if (normalized.LastOpenedScenario is not null && !normalized.Scenarios.ContainsKey(normalized.LastOpenedScenario))
        {
            normalized.LastOpenedScenario = null;
        }

        return normalized;
    }
}

public sealed class AquaViewStandaloneScenarioState
{
    public AquaViewViewerSettings? ViewerSettings { get; set; }

    public StandaloneGraphSettingsData? GraphSettings { get; set; }

    public AquaViewStandaloneManualSources? ManualSources { get; set; }

    /// <summary>
    /// Always returns a new instance, and null viewer or graph settings stay null instead of
    /// becoming defaults.
    /// </summary>
    public static AquaViewStandaloneScenarioState Normalize(AquaViewStandaloneScenarioState? state)
    {
        return new AquaViewStandaloneScenarioState
        {
            ViewerSettings = state?.ViewerSettings is null
                ? null
                : AquaViewViewerSettings.Normalize(state.ViewerSettings),
            GraphSettings = state?.GraphSettings is null
                ? null
                : StandaloneGraphSettingsData.Normalize(state.GraphSettings),
            ManualSources = AquaViewStandaloneManualSources.Normalize(state?.ManualSources),
        };
    }
}

public sealed class AquaViewStandaloneManualSources
{
    public string? Flood { get; set; }

    public string? Network { get; set; }

    public string? Terrain { get; set; }

    /// <summary>
    /// Blank entries become null, others are trimmed, and a set with nothing left collapses to
    /// null. For example, Flood ' a.tif ' with blank Network and Terrain gives Flood 'a.tif' and
    /// two nulls.
    /// </summary>
    public static AquaViewStandaloneManualSources? Normalize(AquaViewStandaloneManualSources? value)
    {
        if (value is null)
        {
            return null;
        }

        var flood = NormalizePathOrNull(value.Flood);
        var network = NormalizePathOrNull(value.Network);
        var terrain = NormalizePathOrNull(value.Terrain);
        if (flood is null && network is null && terrain is null)
        {
            return null;
        }

        return new AquaViewStandaloneManualSources
        {
            Flood = flood,
            Network = network,
            Terrain = terrain,
        };
    }

    private static string? NormalizePathOrNull(string? path)
    {
        return string.IsNullOrWhiteSpace(path) ? null : path.Trim();
    }
}
