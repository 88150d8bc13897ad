/*
 * Keeps viewer, graph and manual-source settings per scenario name for a project and saves or
 * loads them as one JSON file. Reading and saving both run the static Normalize, which pins the
 * version, canonicalises keys through AquaViewProjectPaths.NormalizeScenarioName and clears a
 * last-opened name with no matching entry. GetOrCreateScenario is how callers add to or select
 * from a loaded state. The file methods swallow every exception and report it as null or false.
 */
namespace CyneTra.AquaView;

using System.Text.Json;
using CyneTra.Core.Utl;

internal sealed class AquaViewStandaloneProjectState
{
    public const int CurrentVersion = 1;

    public int Version { get; set; } = CurrentVersion;
    public string? LastOpenedScenario { get; set; }
    /// <summary>
    /// Case-insensitive keys make "Base" and "base" one scenario. Deserialization assigns a new
    /// dictionary without this comparer, which is why Normalize rebuilds it.
    /// </summary>
    public Dictionary<string, AquaViewStandaloneScenarioState> Scenarios { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    public static AquaViewStandaloneProjectState CreateDefault()
    {
        return new AquaViewStandaloneProjectState();
    }

    /// <summary>
    /// Builds a state holding exactly one scenario, stored under the normalized name and marked as
    /// last opened. The viewer and graph objects are normalized in place, so the caller's instances
    /// are changed, while manual sources are copied into a new object or dropped when every path is
    /// blank.
    /// </summary>
    public static AquaViewStandaloneProjectState CreateFromLegacy(
        string scenarioName,
        AquaViewViewerSettings viewerSettings,
        StandaloneGraphSettingsData graphSettings,
        AquaViewStandaloneManualSources? manualSources = null)
    {
        var state = CreateDefault();
        var normalizedScenarioName = AquaViewProjectPaths.NormalizeScenarioName(scenarioName);
        state.LastOpenedScenario = normalizedScenarioName;
        state.Scenarios[normalizedScenarioName] = new AquaViewStandaloneScenarioState
        {
            ViewerSettings = AquaViewViewerSettings.Normalize(viewerSettings),
            GraphSettings = StandaloneGraphSettingsData.Normalize(graphSettings),
            ManualSources = AquaViewStandaloneManualSources.Normalize(manualSources)
        };
        return state;
    }

    public static AquaViewStandaloneProjectState? ReadData(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            AquaViewStandaloneProjectState? state = JsonSerializer.Deserialize<AquaViewStandaloneProjectState>(File.ReadAllText(path), new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // A file holding the JSON literal null deserializes to null, and Normalize turns that
            // into a default state, so only a missing file or an exception yields null.
            return Normalize(state);
        }
        catch
        {
            // Malformed JSON, I/O errors and exceptions from normalization all end here as null.
            return null;
        }
    }

    public bool SaveData(string path)
    {
        try
        {
            string? directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Normalize(this) replaces Scenarios and every scenario state object with new ones, so
            // an object obtained earlier from GetOrCreateScenario is no longer the one stored;
            // look it up again after saving. Names are written in camelCase, which ReadData's
            // case-insensitive matching reads back.
            string json = JsonSerializer.Serialize(Normalize(this), new JsonSerializerOptions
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

    /// <summary>
    /// Returns the live stored instance, creating and storing an empty one when absent, and records
    /// the scenario as last opened even when it already existed.
    /// </summary>
    public AquaViewStandaloneScenarioState GetOrCreateScenario(string scenarioName)
    {
        var normalizedScenarioName = AquaViewProjectPaths.NormalizeScenarioName(scenarioName);
        if (!this.Scenarios.TryGetValue(normalizedScenarioName, out AquaViewStandaloneScenarioState? scenario))
        {
            scenario = new AquaViewStandaloneScenarioState();
            this.Scenarios[normalizedScenarioName] = scenario;
        }

        this.LastOpenedScenario = normalizedScenarioName;
        return scenario;
    }

    public static AquaViewStandaloneProjectState Normalize(AquaViewStandaloneProjectState? state)
    {
        var normalized = state ?? CreateDefault();
        normalized.Version = CurrentVersion;

        // Names that normalize to the same key collapse into one entry, and the one enumerated
        // last wins.
        var scenarios = new Dictionary<string, AquaViewStandaloneScenarioState>(StringComparer.OrdinalIgnoreCase);
        foreach ((string name, AquaViewStandaloneScenarioState value) in normalized.Scenarios ?? new Dictionary<string, AquaViewStandaloneScenarioState>())
        {
            var normalizedName = AquaViewProjectPaths.NormalizeScenarioName(name);
            scenarios[normalizedName] = AquaViewStandaloneScenarioState.Normalize(value);
        }

        normalized.Scenarios = scenarios;
        normalized.LastOpenedScenario = string.IsNullOrWhiteSpace(normalized.LastOpenedScenario)
            ? null
            : AquaViewProjectPaths.NormalizeScenarioName(normalized.LastOpenedScenario);
        // Runs after the dictionary rebuild, so the check is made against normalized keys.
        if (normalized.LastOpenedScenario is not null && !normalized.Scenarios.ContainsKey(normalized.LastOpenedScenario))
        {
            normalized.LastOpenedScenario = null;
        }

        return normalized;
    }
}

internal sealed class AquaViewStandaloneScenarioState
{
    public AquaViewViewerSettings? ViewerSettings { get; set; }
    public StandaloneGraphSettingsData? GraphSettings { get; set; }
    public AquaViewStandaloneManualSources? ManualSources { get; set; }

    /// <summary>
    /// Always returns a new object; for a null state all three members are null. Viewer and graph
    /// settings that are present are normalized in place, and absent ones stay null rather than
    /// becoming defaults.
    /// </summary>
    public static AquaViewStandaloneScenarioState Normalize(AquaViewStandaloneScenarioState? state)
    {
        return new AquaViewStandaloneScenarioState
        {
            ViewerSettings = state?.ViewerSettings is { } viewerSettings ? AquaViewViewerSettings.Normalize(viewerSettings) : null,
            GraphSettings = state?.GraphSettings is { } graphSettings ? StandaloneGraphSettingsData.Normalize(graphSettings) : null,
            ManualSources = AquaViewStandaloneManualSources.Normalize(state?.ManualSources)
        };
    }
}

internal sealed class AquaViewStandaloneManualSources
{
    public string? Flood { get; set; }
    public string? Network { get; set; }
    public string? Terrain { get; set; }

    /// <summary>
    /// Returns null for a null input or when all three paths are blank. Otherwise it returns a new
    /// object with trimmed paths and null in place of blank ones, e.g. Flood "  a.json " and
    /// Network " " give Flood "a.json", Network null.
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
            Terrain = terrain
        };
    }

    private static string? NormalizePathOrNull(string? path)
    {
        return string.IsNullOrWhiteSpace(path) ? null : path.Trim();
    }
}
