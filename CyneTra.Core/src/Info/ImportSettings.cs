using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Import wizard choices, grouped by the page on which they are set.
    /// </summary>
    public class ImportSettings
    {
        // first page
        public int AssetType { get; set; } = 0; // 0 - no selected, 1 to 7 are link types, 11 to 15 are node types
        public int DatasourceType { get; set; } = 0; // 0 for open tables, 1 for table, - ascii file, dbf file, 11 - shape file
        public string Table { get; set; } = "";

        // second page
        public bool UpdateExisting { get; set; } = false;
        public bool UpdateGeometry { get; set; } = false;

        public bool SpatialJoin { get; set; } = false;
        public SpatialRelType SpatialRelType { get; set; } = SpatialRelType.Interect;
        public double SearchDistance { get; set; } = 100;
        public string IDField { get; set; } = "";
        public string Query { get; set; } = "";
        public bool ConvertPump { get; set; } = false;
        public bool ConvertValve { get; set; } = false;

        // thrid page
        public Dictionary<string, string> TwinMappings { get; set; } = null; // key: propertyname; value: column name (for process Twin data (*.CSV)
        /// <summary>
        /// Each mapping stays null until it is assigned. Readers must treat null separately from an
        /// empty dictionary.
        /// </summary>
        public Dictionary<string, string> AssetMappings { get; set; } = null; // key: assetmodel field name; value: column name
        public Dictionary<string, string> InfoMappings { get; set; } = null; // key: info field name; value: column name
    }
}
