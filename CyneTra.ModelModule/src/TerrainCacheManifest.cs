/*
 * Holds the fields that Newtonsoft.Json writes and reads: the source raster's details, a lon/lat
 * extent, a zoom range, the tile format and build progress.
 */
using System;
using Newtonsoft.Json;

namespace CyneTra.ModelModule
{
    internal sealed class TerrainCacheManifest
    {
        public int CacheFormatVersion { get; set; }
        public DateTime SourceRasterLastWriteUtc { get; set; }
        public int? SourceSpatialReferenceWkid { get; set; }
        /// <summary>
        /// This is the only property with a fixed JSON name, and the others follow the serializer's
        /// naming settings.
        /// </summary>
        [JsonProperty("baselineElevation")]
        public double? BaselineElevation { get; set; }
        public double MinLon { get; set; }
        public double MaxLon { get; set; }
        public double MinLat { get; set; }
        public double MaxLat { get; set; }
        public DateTime GeneratedAtUtc { get; set; }
        public int CompletedTiles { get; set; }

        /// <summary>
        /// Strings start empty and zoom, format and status have defaults, so JSON that lacks these
        /// keys still yields usable values; under default settings an explicit null in the JSON
        /// replaces them.
        /// </summary>
        public string ModelName { get; set; } = string.Empty;
        public string ScenarioName { get; set; } = string.Empty;
        public string ElevationLayerName { get; set; } = string.Empty;
        public string SourceRasterPath { get; set; } = string.Empty;
        public string SourceSpatialReferenceSummary { get; set; } = string.Empty;
        public string SourceSpatialReferenceWkt { get; set; } = string.Empty;
        public int MinZoom { get; set; } = 5;
        public int MaxZoom { get; set; } = 18;
        public string TileFormat { get; set; } = "terrarium";
        public string BuildStatus { get; set; } = "complete";
        public string CompletedZooms { get; set; } = string.Empty;
        public TerrainCacheManifest()
        {
        }
    }
}
