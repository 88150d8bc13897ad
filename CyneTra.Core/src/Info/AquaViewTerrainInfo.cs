/*
 * Describes the terrain tiles stored for a scenario: the folders that hold them, the zoom range
 * and tile format, the source raster they came from, and its bounds. The path defaults are built
 * from the shared folder-name constants, and the manifest reader refills them when blank.
 */
using CyneTra.Core.Utl;
using System;
using System.IO;

namespace CyneTra.Core.Info;

public sealed class AquaViewTerrainInfo
{
    public string RootPath { get; set; } = AquaViewProjectPaths.TerrainFolderName;
    /// <summary>
    /// Defaults to the tiles folder inside the default root, i.e. Terrain joined with tiles using
    /// the platform separator.
    /// </summary>
    public string TilesPath { get; set; } = Path.Combine(AquaViewProjectPaths.TerrainFolderName, AquaViewProjectPaths.TilesFolderName);
    public int MinZoom { get; set; } = 5;
    public int MaxZoom { get; set; } = 18;
    public string TileFormat { get; set; } = "terrarium";
    public string ElevationLayerName { get; set; } = string.Empty;
    public string SourceRasterPath { get; set; } = string.Empty;
    public DateTime SourceRasterLastWriteUtc { get; set; }
    public double MinLon { get; set; }
    public double MaxLon { get; set; }
    public double MinLat { get; set; }
    public double MaxLat { get; set; }
    public string SourceSpatialReferenceSummary { get; set; } = string.Empty;
    public DateTime GeneratedAtUtc { get; set; } = DateTime.UtcNow;
}
