/*
 * Describes one validation check by asset type, validation type, title, description and parameter.
 * The constructor sets only the validation type and defaults the data source to Attribute.
 */
using System;
using CyneTra.Core;
using CyneTra.Core.Rehab;

namespace CyneTra.Core.Info
{
    public class ValidationInfo
    {
        public int AssetType { get; set; }
        public ValidationType ValidationType { get; set; }
        public DataSourceType DataSourceType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Parameter { get; set; }

        public ValidationInfo(ValidationType nValType) {
            this.ValidationType = nValType;
            this.DataSourceType = DataSourceType.Attribute;
        }
    }
}
