using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    public class GISExportSettings
    {
        public int DatasourceType { get; set; } = 0; // 0 for open tables, 1 for table, - ascii file, dbf file, 11 - shape file

        public string Table { get; set; } = "";

        public string IDField { get; set; } = "";

        public bool ApplySelection { get; set; } = true;

        /// <summary>
        /// Null until mappings are assigned. Readers must handle null as well as an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, string> FieldMappings { get; set; } = null; // key: propertyname; value: column name
    }
}
