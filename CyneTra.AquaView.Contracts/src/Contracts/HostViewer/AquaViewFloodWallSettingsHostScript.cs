/*
 * Produces a JavaScript statement that stores the camelCase-serialized wall settings in
 * window.__pendingFloodWallSettings. It then passes them to window.setFloodWallSettings only if
 * that function exists; otherwise they stay on window.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

using System;
using System.Text.Json;

public static class AquaViewFloodWallSettingsHostScript
{
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static string BuildSetFloodWallSettingsScript(AquaViewWallSettings wallSettings)
    {
        // Null settings serialize as zero with an empty layer list, so the script always assigns
        // an object.
        var serializedWallSettings = JsonSerializer.Serialize(
            wallSettings ?? CreateEmptyWallSettings(),
            SerializerOptions);

        return "window.__pendingFloodWallSettings = " + serializedWallSettings + "; if (window.setFloodWallSettings) window.setFloodWallSettings(window.__pendingFloodWallSettings);";
    }

    private static AquaViewWallSettings CreateEmptyWallSettings()
    {
        return new AquaViewWallSettings(
            0,
            Array.Empty<AquaViewWallLayerSettings>());
    }
}
