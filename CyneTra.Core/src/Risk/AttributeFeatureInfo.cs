/*
 * Describes one attribute field used as a failure-prediction feature, through its field name,
 * MLFieldIndex and type code, for an asset category and type that default to Water pipes.
 */
using CyneTra.Core.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Risk
{
    public class AttributeFeatureInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual Guid ID { get; set; }
        public string AssetCategory { get; set; }
        public WaterAssetType AssetType { get; set; }
        public string FieldName { get; set; }
        public int MLFieldIndex { get; set; }
        public int FieldType { get; set; }
        public AttributeFeatureInfo()
        {
            ID = Guid.NewGuid();

            AssetCategory = "Water";
            AssetType = WaterAssetType.Pipe;
        }

        public bool IsStringField()
        {
            // Only the type code 4 counts as a string field; any other value, including the
            // default 0, returns false.
            return FieldType == 4;
        }
    }
}
