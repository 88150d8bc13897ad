/*
 * Turns host settings JSON, given either as a raw string or as a message element, into viewer
 * settings: both paths deserialize with case-insensitive property names, then pass the result
 * through AquaViewViewerSettings.Normalize.
 */
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;

namespace CyneTra.AquaView.Contracts.HostViewer;

/// <summary>Wire parsing for host-provided Flood Viewer settings payloads.</summary>
public static class AquaViewViewerSettingsProtocol
{
    private static readonly JsonSerializerOptions ReadOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    public static AquaViewViewerSettings ParseHostMessage(JsonElement root)
    {
        var inner = root;
        // Accepts both a wrapper with an object-valued "settings" member and a flat settings
        // object; a non-object "settings" member is ignored and the whole root is read.
        if (root.TryGetProperty("settings", out var settings) &&
            settings.ValueKind == JsonValueKind.Object)
        {
            inner = settings;
        }

        var parsed = JsonSerializer.Deserialize<AquaViewViewerSettings>(inner.GetRawText(), ReadOptions);
        return AquaViewViewerSettings.Normalize(parsed);
    }

    public static AquaViewViewerSettings ParseSettingsJson(string json)
    {
        var parsed = JsonSerializer.Deserialize<AquaViewViewerSettings>(json, ReadOptions);
        return AquaViewViewerSettings.Normalize(parsed);
    }
}
