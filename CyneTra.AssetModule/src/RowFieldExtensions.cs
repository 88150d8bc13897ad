using ArcGIS.Core.Data;
using System;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Field reads by name on a row, falling back to a default where the row has no such field
    /// or the value is null.
    /// </summary>
    public static class RowFieldExtensions
    {
        public static object find_field_value(this Row pRow, string sField, object pDefault)
        {
            int nIndex = pRow?.FindField(sField) ?? -1;
            if (nIndex < 0) return pDefault;
            object pValue = pRow[nIndex];
            return pValue == null || pValue is DBNull ? pDefault : pValue;
        }

        /// <summary>The field's value as a number; the default when it is missing, null or not a number.</summary>
        public static double find_field_value_as_double(this Row pRow, string sField, double rDefault)
        {
            object pValue = find_field_value(pRow, sField, null);
            if (pValue == null) return rDefault;
            try { return Convert.ToDouble(pValue, System.Globalization.CultureInfo.InvariantCulture); }
            catch (FormatException) { return rDefault; }
            catch (InvalidCastException) { return rDefault; }
        }
    }
}
