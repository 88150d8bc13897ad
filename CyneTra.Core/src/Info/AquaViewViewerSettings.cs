/*
 * Persists a scenario's viewer options as indented JSON, including the embedded symbology and a
 * list of per-asset network overrides. Both ReadData and SaveData pass through Normalize. So
 * whatever is loaded or written carries the current Version, a non-blank basemap, clamped
 * symbology, and only asset entries whose Id is not blank. Failures come back as null or false
 * rather than as exceptions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace CyneTra.Core.Info;

public sealed class AquaViewViewerSettings
{
    public const int CurrentVersion = 1;

    public int Version { get; set; } = CurrentVersion;
    public bool DarkMode { get; set; }
    public string Basemap { get; set; } = "world-street";
    public bool ShowBuildings { get; set; } = true;
    public bool ShowTerrain { get; set; }
    public AquaViewSymbologySettings Symbology { get; set; } = AquaViewSymbologySettings.CreateDefault();
    public bool GraphSelectionMode { get; set; }
    public List<AquaViewNetworkAssetSettings> NetworkAssets { get; set; } = new();
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Sets the same values the property initializers already give, with a fresh symbology object
    /// and an empty asset list.
    /// </summary>
    public static AquaViewViewerSettings CreateDefault()
    {
        return new AquaViewViewerSettings
        {
            Version = CurrentVersion,
            DarkMode = false,
            Basemap = "world-street",
            ShowBuildings = true,
            ShowTerrain = false,
            GraphSelectionMode = false,
            Symbology = AquaViewSymbologySettings.CreateDefault(),
            NetworkAssets = new List<AquaViewNetworkAssetSettings>()
        };
    }

    public static AquaViewViewerSettings ReadData(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        try
        {
            using var reader = new StreamReader(path);
            var jsonString = reader.ReadToEnd();
            var settings = JsonConvert.DeserializeObject<AquaViewViewerSettings>(jsonString);
            // Unlike the manifest reader, a file holding JSON null is not rejected: Normalize
            // turns the null into a default instance.
            return Normalize(settings);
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
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Normalize(this) changes this instance in place, including dropping blank-Id assets,
            // before it is serialized; the caller sees those changes and the new timestamp.
            var settings = Normalize(this) ?? CreateDefault();
            settings.UpdatedAtUtc = DateTime.UtcNow;
            var jsonString = JsonConvert.SerializeObject(settings, Formatting.Indented);
            File.WriteAllText(path, jsonString);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static AquaViewViewerSettings Normalize(AquaViewViewerSettings settings)
    {
        var normalized = settings ?? CreateDefault();
        // Any Version read from the file is overwritten, so older files are saved back with the
        // current number.
        normalized.Version = CurrentVersion;
        normalized.Basemap = string.IsNullOrWhiteSpace(normalized.Basemap) ? "world-street" : normalized.Basemap;
        normalized.Symbology = AquaViewSymbologySettings.Normalize(normalized.Symbology);
        normalized.NetworkAssets ??= new List<AquaViewNetworkAssetSettings>();
        foreach (var asset in normalized.NetworkAssets)
        {
            // Ids are trimmed, and blank ones become empty so the RemoveAll below drops them; e.g.
            // Ids " pipe " and "  " leave one entry, "pipe".
            asset.Id = string.IsNullOrWhiteSpace(asset.Id) ? string.Empty : asset.Id.Trim();
            // Only PointSymbol and LineStyle are cleared to null when blank; Color and
            // OutlineColor are left exactly as read.
            asset.PointSymbol = string.IsNullOrWhiteSpace(asset.PointSymbol) ? null : asset.PointSymbol;
            asset.LineStyle = string.IsNullOrWhiteSpace(asset.LineStyle) ? null : asset.LineStyle;
        }

        // Entries are removed only for a blank Id; two entries with the same Id are both kept.
        normalized.NetworkAssets.RemoveAll(asset => string.IsNullOrWhiteSpace(asset.Id));
        return normalized;
    }
}
