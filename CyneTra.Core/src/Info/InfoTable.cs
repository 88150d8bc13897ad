/*
 * Keeps attribute values for many assets in memory, keyed by asset ID, and runs queries over them.
 * SaveDataTable fills or merges the store from DataTable rows, using the field list in TableInfo.
 * GetQueryIDList walks the query's expression tree for each stored asset and collects the IDs that
 * match. GetDataTable turns the store back into a typed DataTable, optionally limited to such an
 * ID set. All of these share ElmInfos and TableInfo, so TableInfo must hold fields before saving
 * or exporting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyneTra.Core.Utl;

namespace CyneTra.Core.Info
{
    public class InfoTable
    {
        /// <summary>
        /// A pseudo-field that, in any letter case, resolves to the asset's dictionary key rather
        /// than to a stored attribute, so queries can filter by ID.
        /// </summary>
        public const string AssetIdQueryField = "AssetId";

        public TableInfo TableInfo   { get; set; } = null;
        /// <summary>
        /// Keyed by asset ID; each ElementInfo's ElmInfo maps a field name to the raw value copied
        /// from a DataTable cell.
        /// </summary>
        public Dictionary<string, ElementInfo> ElmInfos { get; set; } = null;
        /// <summary>
        /// Returns null when there is no store, no query or no executable expression; otherwise
        /// returns the IDs whose evaluation is true, which may be an empty set.
        /// </summary>
        public HashSet<string> GetQueryIDList(QueryInfo pQueryInfo)
        {
            if (ElmInfos == null || pQueryInfo == null)
                return null;

            pQueryInfo.EnsurePortableValues();
            var pExpression = pQueryInfo.GetExecutableExpression();
            if (pExpression == null)
                return null;
            // Resolves each condition field's type once, case-insensitively, so the per-asset
            // evaluation below does not search TableInfo.Fields again.
            var pFieldTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            var conditions = pQueryInfo.GetConditionExpressions();
            // If any condition names AssetId, assets with no attributes still get evaluated,
            // because their key alone can satisfy the query.
            var bAssetIdQuery = conditions.Any(p => IsAssetIdQueryField(p.Field));
            foreach (var pExp in conditions)
            {
                if (!pFieldTypes.ContainsKey(pExp.Field))
                    pFieldTypes[pExp.Field] = GetFieldType(pExp.Field);
            }

            var pSet = new HashSet<string>();
            foreach (var pElm in ElmInfos)
            {
                if (string.IsNullOrEmpty(pElm.Key))
                    continue;
                if (!bAssetIdQuery && (pElm.Value?.ElmInfo == null || pElm.Value.ElmInfo.Count < 1))
                    continue;
                if (EvaluateExpression(pElm.Key, pElm.Value, pQueryInfo, pExpression, pFieldTypes))
                    pSet.Add(pElm.Key);
            }

            return pSet;
        }
        /// <summary>
        /// Falls back to string when the field is AssetId, when there is no field list, or when no
        /// field matches by name ignoring case.
        /// </summary>
        private Type GetFieldType(string sField)
        {
            var pType = typeof(string);
            if (IsAssetIdQueryField(sField))
                return pType;
            if (TableInfo == null || TableInfo.Fields == null)
                return pType;
            var pField = TableInfo.Fields.FirstOrDefault(p => string.Equals(p.Name, sField, StringComparison.OrdinalIgnoreCase));
            if (pField == null)
                return pType;
            return pField.GetFieldType();
        }
        /// <summary>
        /// Evaluates one node for one asset: a condition node compares a value, and a group node
        /// combines its children recursively.
        /// </summary>
        private bool EvaluateExpression(string sAssetId, ElementInfo pElmInfo, QueryInfo pQueryInfo, QueryExpressionInfo pExpression, Dictionary<string, Type> pFieldTypes)
        {
            if (pExpression.IsCondition)
            {
                if (string.IsNullOrWhiteSpace(pExpression.Field))
                    return false;
                var pRecordValue = GetFieldValue(sAssetId, pElmInfo, pExpression.Field);
                // The right-hand side is either another field of the same asset or the query's
                // literal value for this condition.
                var pCompareValue = QueryInfo.IsFieldOperand(pExpression)
                    ? GetFieldValue(sAssetId, pElmInfo, pExpression.CompareField)
                    : pQueryInfo.GetEvaluationValue(pExpression);
                return CompareFieldValue(pRecordValue, pCompareValue, pExpression.Operation, pFieldTypes[pExpression.Field]);
            }

            // Tracks whether any non-null child exists, so an empty group evaluates to false
            // instead of to the neutral value of And.
            var hasChildren = false;
            foreach (var pChild in pExpression.Children ?? Enumerable.Empty<QueryExpressionInfo>())
            {
                if (pChild == null)
                    continue;
                hasChildren = true;
                var bCurrent = EvaluateExpression(sAssetId, pElmInfo, pQueryInfo, pChild, pFieldTypes);
                // Short-circuits: Or stops at the first true child and And stops at the first
                // false one.
                if (pExpression.LogicalOperator == QueryLogicalOperator.Or && bCurrent)
                    return true;
                if (pExpression.LogicalOperator == QueryLogicalOperator.And && !bCurrent)
                    return false;
            }
            // After the loop, And means every child was true, so the result is true if at least
            // one child existed. Or means no child was true, so the result is false. Example: Or
            // over [false, false] gives false, and And over [true, true] gives true.
            return hasChildren && pExpression.LogicalOperator == QueryLogicalOperator.And;
        }
        /// <summary>
        /// Missing attributes yield null, which the IsNull and text operations treat as empty.
        /// </summary>
        private static object GetFieldValue(string sAssetId, ElementInfo pElmInfo, string sField)
        {
            if (IsAssetIdQueryField(sField))
                return sAssetId;

            if (pElmInfo?.ElmInfo == null)
                return null;

            // Tries the exact key first, then falls back to a linear scan ignoring case, so a
            // query on "name" still finds a stored "NAME".
            if (pElmInfo.ElmInfo.TryGetValue(sField, out var exactValue))
                return exactValue;

            foreach (var item in pElmInfo.ElmInfo)
            {
                if (string.Equals(item.Key, sField, StringComparison.OrdinalIgnoreCase))
                    return item.Value;
            }
            return null;
        }
        /// <summary>
        /// IsNull, IsNotNull and the text operations use the raw record value; all other operations
        /// first convert both sides with GetComparableValue and then compare them dynamically. An
        /// unknown operation returns false.
        /// </summary>
        private bool CompareFieldValue(object pRecordValue, object pCompareValue, CompareFieldOperation nOperation, Type nFldType)
        {
            if (nOperation == CompareFieldOperation.IsNull)
                return IsNullQueryValue(pRecordValue);
            if (nOperation == CompareFieldOperation.IsNotNull)
                return !IsNullQueryValue(pRecordValue);
            switch (nOperation)
            {
                case CompareFieldOperation.BeginsWith:
                    return CompareTextQueryValue(pRecordValue, pCompareValue, (sRecord, sCompare) => sRecord.StartsWith(sCompare, StringComparison.OrdinalIgnoreCase));
                case CompareFieldOperation.EndsWith:
                    return CompareTextQueryValue(pRecordValue, pCompareValue, (sRecord, sCompare) => sRecord.EndsWith(sCompare, StringComparison.OrdinalIgnoreCase));
                case CompareFieldOperation.ContainsText:
                    return CompareTextQueryValue(pRecordValue, pCompareValue, (sRecord, sCompare) => sRecord.IndexOf(sCompare, StringComparison.OrdinalIgnoreCase) >= 0);
                case CompareFieldOperation.DoesNotContainText:
                    // The negation means an empty record or an empty search text yields true here,
                    // since CompareTextQueryValue returns false for either.
                    return !CompareTextQueryValue(pRecordValue, pCompareValue, (sRecord, sCompare) => sRecord.IndexOf(sCompare, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            dynamic pRecord = GetComparableValue(pRecordValue, nOperation, nFldType, false);
            dynamic pCompare = GetComparableValue(pCompareValue, nOperation, nFldType, true);
            switch (nOperation)
            {
                case CompareFieldOperation.Equal: return pRecord == pCompare;
                case CompareFieldOperation.NotEqual: return pRecord != pCompare;
                // For string-typed fields, ordering uses a case-insensitive string comparison,
                // because the relational operators on dynamic values need numeric operands.
                case CompareFieldOperation.Greater: return nFldType == typeof(string) ? CompareTextValue(pRecord, pCompare) > 0 : pRecord > pCompare;
                case CompareFieldOperation.Less: return nFldType == typeof(string) ? CompareTextValue(pRecord, pCompare) < 0 : pRecord < pCompare;
                case CompareFieldOperation.GreaterEqual: return nFldType == typeof(string) ? CompareTextValue(pRecord, pCompare) >= 0 : pRecord >= pCompare;
                case CompareFieldOperation.LessEqual: return nFldType == typeof(string) ? CompareTextValue(pRecord, pCompare) <= 0 : pRecord <= pCompare;
                // For Contains, both sides are kept as raw values or "", and the match is
                // membership in the compare list, not a substring search.
                case CompareFieldOperation.Contains: return ContainsQueryValue(pRecord, pCompare);
                case CompareFieldOperation.DoesNotContain: return !ContainsQueryValue(pRecord, pCompare);
            }
            return false;
        }
        private static int CompareTextValue(object pRecord, object pCompare)
        {
            return string.Compare(Convert.ToString(pRecord), Convert.ToString(pCompare), StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Both strings must be non-empty; otherwise the result is false whatever the predicate
        /// would return.
        /// </summary>
        private static bool CompareTextQueryValue(object pRecordValue, object pCompareValue, Func<string, string, bool> pCompare)
        {
            var record = Convert.ToString(pRecordValue);
            var compare = QueryInfo.NormalizePortableValue(pCompareValue);
            if (string.IsNullOrEmpty(record) || string.IsNullOrEmpty(compare))
                return false;
            return pCompare(record, compare);
        }
        /// <summary>
        /// Maps a value to something that == and &lt; can compare for the field type. Strings and
        /// the Contains operations get "" for null-like input. Booleans become 1 or 0, dates become
        /// decimal days, and anything else becomes a double.
        /// </summary>
        private object GetComparableValue(object value, CompareFieldOperation nOperation, Type nFldType, bool bCompareValue)
        {
            if (nFldType == typeof(string) || nOperation == CompareFieldOperation.Contains || nOperation == CompareFieldOperation.DoesNotContain)
                return IsNullQueryValue(value) ? "" : value;
            if (nFldType == typeof(bool))
            {
                var sValue = QueryInfo.NormalizePortableValue(value) ?? "";
                // Example: a stored "true" becomes 1 and a stored "false" becomes 0, so Greater
                // can order booleans as numbers.
                return StringHandling.Str2Bool(sValue, false) ? 1 : 0;
            }
            if (nFldType == typeof(DateTime))
                return StringHandling.ToDecimalDays(bCompareValue
                    ? StringHandling.ConvertToDateTime(Convert.ToString(value))
                    : Convert.ToDateTime(value == DBNull.Value ? null : value));
            return bCompareValue ? Convert.ToDouble(value) : StringHandling.DBObj2Dbl(value);
        }
        /// <summary>
        /// Treats null, DBNull and any value whose string form is empty as null.
        /// </summary>
        private bool IsNullQueryValue(object value)
        {
            if (value == null || value == DBNull.Value)
                return true;
            return string.IsNullOrEmpty(Convert.ToString(value));
        }
        /// <summary>
        /// The record is normalized to one string, and the compare value may yield several strings.
        /// The match succeeds if any non-empty item equals the record ignoring case, e.g. record
        /// "B" against items "a" and "b" is true.
        /// </summary>
        private bool ContainsQueryValue(object pRecordValue, object pCompareValue)
        {
            if (pRecordValue == null || pCompareValue == null)
                return false;
            var recordValue = QueryInfo.NormalizePortableValue(pRecordValue);
            if (string.IsNullOrEmpty(recordValue))
                return false;
            foreach (var item in QueryInfo.NormalizePortableValues(pCompareValue))
            {
                if (string.IsNullOrEmpty(item))
                    continue;
                if (string.Equals(recordValue, item, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns null without fields; otherwise AssetId comes first, followed by the table
        /// fields, with duplicates removed ignoring case, so a table field named "assetid" is
        /// dropped.
        /// </summary>
        public string[] GetTableFields()
        {
            if (TableInfo?.Fields == null || TableInfo.Fields.Count == 0)
                return null;
            return new[] { AssetIdQueryField }
                .Concat(TableInfo.Fields.Select(p => p.Name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }
        public static bool IsAssetIdQueryField(string sField)
        {
            return string.Equals(sField, AssetIdQueryField, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Returns false when TableInfo has no fields or the table is null, and true after a merge.
        /// </summary>
        public bool SaveDataTable(DataTable pTable, bool bReset)
        {
            if (TableInfo == null || TableInfo.Fields == null || TableInfo.Fields.Count < 1)
                return false;
            // The reset happens before the null-table check, so SaveDataTable(null, true) empties
            // the store and still returns false.
            if (bReset)
                ElmInfos = new Dictionary<string, ElementInfo>();
            if (pTable == null)
                return false;
            if (ElmInfos == null)
                ElmInfos = new Dictionary<string, ElementInfo>();
            var nCount = pTable.Rows.Count;
            var pFields = TableInfo.Fields;
            for (int i = 0; i < nCount; i++)
            {
                var pRow = pTable.Rows[i];
                // Every row is keyed by its "ID" column as a string; rows with an empty ID are
                // skipped.
                var nID = StringHandling.DBObj2Str(pRow["ID"]);
                if (string.IsNullOrEmpty(nID))
                    continue;
                // A repeated ID merges into the existing element, and later rows overwrite fields
                // with the same name.
                if (!ElmInfos.ContainsKey(nID))
                    ElmInfos[nID] = new ElementInfo();
                if (ElmInfos[nID] == null)
                    ElmInfos[nID] = new ElementInfo();
                if (ElmInfos[nID].ElmInfo == null)
                    ElmInfos[nID].ElmInfo = new Dictionary<string, object>();
                foreach (var pField in pFields)
                {
                    // Only columns named in TableInfo.Fields are copied, and each cell is stored
                    // raw, DBNull included.
                    if (!pTable.Columns.Contains(pField.Name))
                        continue;
                    ElmInfos[nID].ElmInfo[pField.Name] = pRow[pField.Name];
                }
            }
            return true;
        }
        /// <summary>
        /// Returns null when TableInfo has no fields. A non-null pIDSet keeps only those IDs,
        /// typically the set from GetQueryIDList.
        /// </summary>
        public DataTable GetDataTable(HashSet<string> pIDSet = null)
        {
            if (TableInfo == null || TableInfo.Fields == null || TableInfo.Fields.Count < 1)
                return null;
            var pTable = new DataTable();
            pTable.Columns.Add("ID", typeof(string));
            for (int i = 0; i < TableInfo.Fields.Count; i++)
            {
                var pField = TableInfo.Fields[i];
                if (string.IsNullOrEmpty(pField.Name))
                    continue;
                // Column types come from each field's GetFieldType, and the alias, when set,
                // becomes the caption while the name stays the column key.
                var pColumn = pTable.Columns.Add(pField.Name, pField.GetFieldType());
                if (!string.IsNullOrEmpty(pField.Alias))
                    pColumn.Caption = pField.Alias;
            }
            // Any exception while filling rows is swallowed, so the returned table holds the rows
            // added before it occurred.
            try
            {
                if (ElmInfos != null && ElmInfos.Count > 0)
                {
                    foreach (var pItem in ElmInfos)
                    {
                        // Elements that are null or have no attributes produce no row.
                        if (pItem.Value == null)
                            continue;
                        var pInfo = pItem.Value.ElmInfo;
                        if (pInfo == null || pInfo.Count < 1)
                            continue;
                        var sID = pItem.Key;
                        if (string.IsNullOrEmpty(sID))
                            continue;
                        if (pIDSet != null && !pIDSet.Contains(sID))
                            continue;
                        var pRow = pTable.NewRow();
                        pRow["ID"] = sID;
                        foreach (var pField in pInfo)
                        {
                            // Attributes with no matching column are left out.
                            if (!pTable.Columns.Contains(pField.Key))
                                continue;
                            // Null or whitespace-only values become DBNull, so typed columns never
                            // receive an empty string.
                            if (pField.Value == null || string.IsNullOrWhiteSpace(pField.Value.ToString()))
                            {
                                pRow[pField.Key] = DBNull.Value;
                                continue;
                            }
                            var pColumnType = pTable.Columns[pField.Key].DataType;
                            string value = pField.Value.ToString();
                            // Numeric and boolean columns are parsed from the value's string form.
                            // Unparsable text falls back to 0 or false rather than failing the
                            // row.
                            if (pColumnType == typeof(double))
                            {
                                pRow[pField.Key] = StringHandling.Str2Dbl(value, 0);
                                continue;
                            }
                            if (pColumnType == typeof(int))
                            {
                                pRow[pField.Key] = StringHandling.Str2Int(value, 0);
                                continue;
                            }
                            if (pColumnType == typeof(bool))
                            {
                                pRow[pField.Key] = StringHandling.Str2Bool(value, false);
                                continue;
                            }
                            // Other column types receive the stored object unchanged, and
                            // DataTable converts it to the column type.
                            pRow[pField.Key] = pField.Value;
                        }
                        pTable.Rows.Add(pRow);
                    }
                }
            }
            catch { }
            return pTable;
        }
        /// <summary>
        /// Removes the key from every element using the attribute dictionary's own key comparison,
        /// unlike the case-insensitive fallback in GetFieldValue. Elements without attributes are
        /// skipped.
        /// </summary>
        public void RemoveField(string sField)
        {
            if (ElmInfos == null)
                return;
            foreach (var pItem in ElmInfos)
            {
                var pInfo = pItem.Value;
                if (pInfo == null || pInfo.ElmInfo == null || pInfo.ElmInfo.Count < 1)
                    continue;
                pInfo.ElmInfo.Remove(sField);
            }
        }
    }
}
