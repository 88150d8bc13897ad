/*
 * Import options: asset type, data source type and table, whether to update existing records and
 * geometry, an optional spatial join with its relation and search distance, ID field and query,
 * pump and valve conversion, and three mapping dictionaries that start null.
 */
using CyneTra.Core;
using CyneTra.Core.Common;


namespace CyneTra.Core.Info
{
    public class ImportSettings
    {
        public int AssetType { get; set; } = 0;
        public int DatasourceType { get; set; } = 0;
        public string Table { get; set; } = "";
        public bool UpdateExisting { get; set; } = false;
        public bool UpdateGeometry { get; set; } = false;
        public bool SpatialJoin { get; set; } = false;
        /// <summary>
        /// The spatial join is off by default, with the intersect relation and a search distance of
        /// 100.
        /// </summary>
        public SpatialRelType SpatialRelType { get; set; } = SpatialRelType.Interect;
        public double SearchDistance { get; set; } = 100;
        public string IDField { get; set; } = "";
        public string Query { get; set; } = "";
        public bool ConvertPump { get; set; } = false;
        public bool ConvertValve { get; set; } = false;
        public Dictionary<string, string> TwinMappings { get; set; } = null;
        public Dictionary<string, string> AssetMappings { get; set; } = null;
        public Dictionary<string, string> InfoMappings { get; set; } = null;
    }
}
