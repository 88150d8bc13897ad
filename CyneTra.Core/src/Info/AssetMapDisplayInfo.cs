/*
 * Settings for showing one asset data value on the map: which data and field, labels, decimal
 * places and heat map.
 */
using System;

namespace CyneTra.Core.Info
{
    public class AssetMapDisplayInfo
    {
        public AssetDataType DataType { get; set; } = AssetDataType.Risk;
        public string DataName { get; set; }
        public string Field { get; set; }
        public bool ShowLabel { get; set; }
        public int DecimalPlaces { get; set; }
        public bool DisplayHeatMap { get; set; }

        /// <summary>
        /// Returns the first token before "(" when Field has one, Field itself otherwise, and an
        /// empty string when Field is unset.
        /// </summary>
        public string GetDBField()
        {
            if (string.IsNullOrEmpty(Field)) return "";
            else if (Field.IndexOf("(") >= 0) return Utl.StringHandling.GetFirstToken(Field,"(");
            else return Field;
        }
        public AssetMapDisplayInfo()
        {
            DataName = "";
            Field = "";
            DecimalPlaces = 1;
            DisplayHeatMap = false;
        }
    }
}
