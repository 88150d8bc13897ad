/*
 * Export settings: data source type, table, ID field, whether to apply the selection (on by
 * default), and field mappings that start null rather than empty.
 */
using CyneTra.Core.Common;
using CyneTra.Core;

namespace CyneTra.Core.Info
{
    public class GISExportSettings
    {
        public int DatasourceType { get; set; } = 0;
        public string Table { get; set; } = "";
        public string IDField { get; set; } = "";
        public bool ApplySelection { get; set; } = true;

        public Dictionary<string, string> FieldMappings { get; set; } = null;
    }
}
