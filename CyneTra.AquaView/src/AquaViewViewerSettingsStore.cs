using System.Text.Json;

namespace CyneTra.AquaView;

/// <summary>
/// Reads viewer settings from a page message or a legacy viewer-settings.json file, always
/// normalized.
/// </summary>
internal static class AquaViewViewerSettingsStore
{
    private static readonly JsonSerializerOptions ReadOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Settings may be nested under "settings" or sent as the message's own fields.
    /// </summary>
    public static AquaViewViewerSettings ParseHostMessage(JsonElement root)
    {
        var settingsElement = root.TryGetProperty("settings", out var nested) && nested.ValueKind == JsonValueKind.Object
            ? nested
            : root;
        return AquaViewViewerSettings.Normalize(JsonSerializer.Deserialize<AquaViewViewerSettings>(settingsElement.GetRawText(), ReadOptions));
    }

    public static AquaViewViewerSettings LoadOrDefault(string? path)
        => ReadData(path) ?? AquaViewViewerSettings.CreateDefault();

    public static AquaViewViewerSettings? ReadData(string? path)
        => string.IsNullOrWhiteSpace(path) ? null : AquaViewViewerSettings.ReadData(path!);
}
