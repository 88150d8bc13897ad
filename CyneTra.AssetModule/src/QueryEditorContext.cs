using CyneTra.Core.Info;
using CyneTra.Core.Rehab;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// What the query editor builds its queries against: the asset type, where the data comes
    /// from and, for external sources, the layer or table and its ID field. Each query the editor
    /// makes takes these values over.
    /// </summary>
    public class QueryEditorContext
    {
        public int AssetType { get; set; }
        public DataSourceType DataSourceType { get; set; }
        public int FieldType { get; set; }
        public bool ConditionTable { get; set; }
        public DetailTableType DetailTableType { get; set; }
        public string LayerName { get; set; } = "";
        public string IDField { get; set; } = "";
    }
}
