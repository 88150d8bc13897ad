/*
 * Holds where survey data is read from: a datasource type, the inspection and condition table
 * names and their ID fields, and ConditionInspIDFld. The strings default to empty, while both
 * mapping dictionaries default to null and need a null check before use.
 */
using System.Collections.Generic;

namespace CyneTra.Core.Survey
{
    public class SurveyImportSettings
    {
        public int DatasourceType { get; set; } = 0;
        public string InspectionTable { get; set; } = "";
        public string ConditionTable { get; set; } = "";
        public string InsptionIDFld { get; set; } = "";
        public string ConditionIDFld { get; set; } = "";
        public string ConditionInspIDFld { get; set; } = "";

        //前面是导入设置的内容，后面暂用来保存匹配的关系
        public Dictionary<string, string> InspectionMappings { get; set; } = null;
        public Dictionary<string, string> ConditionMappings { get; set; } = null;
    }
}
