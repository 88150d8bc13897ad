using System.Text.Json;

namespace CyneTra.AquaView;

internal enum StandaloneRecentEntryType
{
    ProjectFolder,
    ManualSession
}

/// <summary>
/// One entry of the start screen's recent list: a project folder with its scenario, or a manual
/// session's flood, network and terrain sources.
/// </summary>
internal sealed class StandaloneRecentItem
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public StandaloneRecentEntryType EntryType { get; set; }
    public string DisplayLabel { get; set; } = string.Empty;
    public string? SelectedFolderPath { get; set; }
    public string? AquaViewRoot { get; set; }
    public string? ScenarioName { get; set; }
    public string? FloodPath { get; set; }
    public string? NetworkPath { get; set; }
    public string? TerrainPath { get; set; }
    public DateTime LastOpenedUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>
/// Recent items kept in a JSON file in the user's LocalApplicationData\AquaTwin\AquaView folder,
/// newest first and at most MaxItems. An unreadable file counts as empty.
/// </summary>
internal sealed class StandaloneRecentItemsStore
{
    public const int MaxItems = 10;

    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        WriteIndented = true,
    };

    private readonly string _filePath;

    public StandaloneRecentItemsStore(string? filePath = null)
    {
        _filePath = string.IsNullOrWhiteSpace(filePath)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AquaTwin", "AquaView", "recent-items.json")
            : Path.GetFullPath(filePath);
    }

    /// <summary>
    /// Items whose sources still exist: the project folder, or the manual session's flood file.
    /// </summary>
    public IReadOnlyList<StandaloneRecentItem> LoadValidItems()
        => Load().Where(item => item.EntryType == StandaloneRecentEntryType.ProjectFolder
                ? !string.IsNullOrWhiteSpace(item.SelectedFolderPath) && Directory.Exists(item.SelectedFolderPath)
                : !string.IsNullOrWhiteSpace(item.FloodPath) && File.Exists(item.FloodPath))
            .ToArray();

    public void Remove(string id)
    {
        var items = Load();
        if (items.RemoveAll(item => string.Equals(item.Id, id, StringComparison.OrdinalIgnoreCase)) > 0)
        {
            Save(items);
        }
    }

    public void AddOrUpdateProjectFolderRecent(string selectedFolder, string aquaViewRoot, string scenarioName, string displayLabel)
    {
        var folder = Path.GetFullPath(selectedFolder);
        AddOrUpdate(
            item => item.EntryType == StandaloneRecentEntryType.ProjectFolder
                && string.Equals(item.SelectedFolderPath, folder, StringComparison.OrdinalIgnoreCase)
                && string.Equals(item.ScenarioName, scenarioName, StringComparison.OrdinalIgnoreCase),
            item =>
            {
                item.EntryType = StandaloneRecentEntryType.ProjectFolder;
                item.SelectedFolderPath = folder;
                item.AquaViewRoot = Path.GetFullPath(aquaViewRoot);
                item.ScenarioName = scenarioName;
                item.DisplayLabel = displayLabel;
            });
    }

    public void AddOrUpdateManualSessionRecent(string floodPath, string? networkPath, string? terrainPath, string displayLabel)
    {
        var flood = Path.GetFullPath(floodPath);
        AddOrUpdate(
            item => item.EntryType == StandaloneRecentEntryType.ManualSession
                && string.Equals(item.FloodPath, flood, StringComparison.OrdinalIgnoreCase),
            item =>
            {
                item.EntryType = StandaloneRecentEntryType.ManualSession;
                item.FloodPath = flood;
                item.NetworkPath = networkPath;
                item.TerrainPath = terrainPath;
                item.DisplayLabel = displayLabel;
            });
    }

    private void AddOrUpdate(Func<StandaloneRecentItem, bool> matches, Action<StandaloneRecentItem> update)
    {
        var items = Load();
        var item = items.FirstOrDefault(matches) ?? new StandaloneRecentItem();
        items.Remove(item);
        update(item);
        item.LastOpenedUtc = DateTime.UtcNow;
        items.Insert(0, item);
        Save(items.Take(MaxItems).ToList());
    }

    private List<StandaloneRecentItem> Load()
    {
        try
        {
            return File.Exists(_filePath)
                ? JsonSerializer.Deserialize<List<StandaloneRecentItem>>(File.ReadAllText(_filePath), SerializerOptions) ?? new List<StandaloneRecentItem>()
                : new List<StandaloneRecentItem>();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return new List<StandaloneRecentItem>();
        }
    }

    private void Save(List<StandaloneRecentItem> items)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
        File.WriteAllText(_filePath, JsonSerializer.Serialize(items, SerializerOptions));
    }
}
