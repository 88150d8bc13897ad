/*
 * Keeps a table's records in memory as a dictionary from record ID to an element holding field
 * values, with TableInfo describing the fields. SaveDataTable fills that store from a DataTable's
 * rows and GetDataTable builds a typed DataTable back from it, optionally limited to a set of IDs.
 * GetQueryIDList runs a one- or two-condition query over the stored elements and returns the IDs
 * that match, which can then be passed to GetDataTable. Each condition's values are made
 * comparable according to the field's declared type before the operator is applied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CyneTra.Core.Info
{
    public class InfoTable
    {
        public TableInfo TableInfo { get; set; }
        /// <summary>
        /// Keyed by record ID; each element's ElmInfo maps field name to the raw value copied from
        /// a DataRow, which may be DBNull.
        /// </summary>
        public Dictionary<string,ElementInfo> ElmInfos { get; set; }

        /// <summary>
        /// Returns null when nothing is stored or the query has no first field; otherwise returns
        /// the IDs whose element passes ValidateElmInfo, which may be an empty set.
        /// </summary>
        public HashSet<string> GetQueryIDList(QueryInfo pQueryInfo )
        {
            if (ElmInfos == null) return null;
            if (string.IsNullOrEmpty(pQueryInfo.Field1)) return null;

            // Field types are looked up once here, so the same conversion rules are applied to
            // every element in the loop.
            Type nFldType1 = GetFieldType(pQueryInfo.Field1);
            Type nFldType2 = typeof(string);
            if (!string.IsNullOrEmpty(pQueryInfo.Field1)) nFldType2 = GetFieldType(pQueryInfo.Field2);

            HashSet<string> vSet = new HashSet<string>();
            foreach (var x in ElmInfos)
            {
                if (string.IsNullOrEmpty(x.Key)) continue;
                if (vSet.Contains(x.Key)) continue;
                if (x.Value == null || x.Value.ElmInfo == null) continue;
                if (ValidateElmInfo(x.Value, pQueryInfo, nFldType1, nFldType2))
                {
                    vSet.Add(x.Key);
                }
            }
            return vSet;
        }

        /// <summary>
        /// Falls back to string when there is no field list or no field with this exact,
        /// case-sensitive name, so unknown fields are compared as text.
        /// </summary>
        private Type GetFieldType( string sField )
        {
            Type nType = typeof(string);
            if (TableInfo == null || TableInfo.Fields == null) return nType;
            FieldInfo fInfo = TableInfo.Fields.FirstOrDefault(p => p.Name == sField);
            if (fInfo == null) return nType;
            return fInfo.GetFieldType();
        }

        /// <summary>
        /// A field missing from the element is compared as null. When Field2 is empty only the
        /// first condition counts; otherwise IsAnd chooses between AND and OR. Both conditions are
        /// evaluated first, so there is no short-circuit.
        /// </summary>
        private bool ValidateElmInfo( ElementInfo pElmInfo, QueryInfo pQueryInfo, Type nFldType1, Type nFldType2 )
        {
            pQueryInfo.EnsurePortableValues();
            if (pElmInfo.ElmInfo == null || pElmInfo.ElmInfo.Count < 1) return false;

            object tValue1 = null;
            if (pElmInfo.ElmInfo.ContainsKey(pQueryInfo.Field1)) tValue1 = pElmInfo.ElmInfo[pQueryInfo.Field1];
            var exp1 = CompareFieldValue(tValue1, pQueryInfo.GetEvaluationValue1(), pQueryInfo.FieldOperation1, nFldType1);
            if (string.IsNullOrEmpty(pQueryInfo.Field2)) return exp1;

            object tValue2 = null;
            if (pElmInfo.ElmInfo.ContainsKey(pQueryInfo.Field2)) tValue2 = pElmInfo.ElmInfo[pQueryInfo.Field2];
            var exp2 = CompareFieldValue(tValue2, pQueryInfo.GetEvaluationValue2(), pQueryInfo.FieldOperation2, nFldType2);
            if (pQueryInfo.IsAnd)
            {
                return exp1 && exp2;
            }
            return exp1 || exp2;
        }

        /// <summary>
        /// IsNull and IsNotNull are handled before any conversion, so they work for every field
        /// type. Any other operation goes through GetComparableValue, so both sides end up with the
        /// same kind of value.
        /// </summary>
        private bool CompareFieldValue(object pRecordValue, object pCompareValue, CompareFieldOperation nOperation, Type nFldType)
        {
            if (nOperation == CompareFieldOperation.IsNull)
            {
                return IsNullQueryValue(pRecordValue);
            }
            if (nOperation == CompareFieldOperation.IsNotNull)
            {
                return !IsNullQueryValue(pRecordValue);
            }

            // Declared dynamic so that the operators below resolve at run time for whatever
            // GetComparableValue returns, such as strings, 0 or 1, or numbers.
            dynamic a = GetComparableValue(pRecordValue, nOperation, nFldType, false);
            dynamic b = GetComparableValue(pCompareValue, nOperation, nFldType, true);
            switch (nOperation)
            {
                case CompareFieldOperation.Equal:
                    return a == b;
                case CompareFieldOperation.NotEqual:
                    return a != b;
                case CompareFieldOperation.Greater:
                    // Strings have no greater-than operator, so string operands are ordered with
                    // an ordinal comparison instead. For example, "B" is less than "a", and "10"
                    // is less than "9".
                    return a is string || b is string ? CompareText(a, b) > 0 : a > b;
                case CompareFieldOperation.Less:
                    return a is string || b is string ? CompareText(a, b) < 0 : a < b;
                case CompareFieldOperation.GreaterEqual:
                    return a is string || b is string ? CompareText(a, b) >= 0 : a >= b;
                case CompareFieldOperation.LessEqual:
                    return a is string || b is string ? CompareText(a, b) <= 0 : a <= b;
                case CompareFieldOperation.Contains:
                    return ContainsQueryValue(a, b);
                case CompareFieldOperation.DoesNotContain:
                    return !ContainsQueryValue(a, b);
            }
            return false;
        }

        /// <summary>
        /// Text fields and Contains operations keep the raw value, with null, DBNull and empty all
        /// becoming "". Bool fields become 1 or 0, so "true" greater than "false" traces as 1 &gt;
        /// 0. Dates pass through ToDecimalDays. Every other type becomes a double.
        /// </summary>
        private object GetComparableValue(object value, CompareFieldOperation nOperation, Type nFldType, bool bCompareValue)
        {
            if (nFldType == typeof(string) || nOperation == CompareFieldOperation.Contains ||
                nOperation == CompareFieldOperation.DoesNotContain)
            {
                return IsNullQueryValue(value) ? "" : value;
            }
            else if (nFldType == typeof(bool))
            {
                string sTmp = QueryInfo.NormalizePortableValue(value) ?? "";
                if (Utl.StringHandling.Str2Bool(sTmp, false)) return 1;
                else return 0;
            }
            else if (nFldType == typeof(DateTime))
            {
                // The query value is parsed from its string form, while the record value goes
                // through Convert.ToDateTime, where DBNull is first mapped to null and null yields
                // DateTime.MinValue.
                if (bCompareValue) return Utl.StringHandling.ToDecimalDays(Utl.StringHandling.ConvertToDateTime(Convert.ToString(value)));
                return Utl.StringHandling.ToDecimalDays(Convert.ToDateTime(value == System.DBNull.Value ? null : value));
            }
            if (bCompareValue) return Convert.ToDouble(value);
            return Utl.StringHandling.DBObj2Dbl(value);
        }

        private static int CompareText(object a, object b)
        {
            return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.Ordinal);
        }

        /// <summary>
        /// Treats null, DBNull and any value whose string form is empty as null, so an empty string
        /// matches IsNull.
        /// </summary>
        private bool IsNullQueryValue(object value)
        {
            if (value == null || value == System.DBNull.Value) return true;
            return string.IsNullOrEmpty(Convert.ToString(value));
        }

        /// <summary>
        /// Despite the name, this is a case-insensitive whole-value match against any one of the
        /// query's values. For example, if the items are "A" and "b", a record value of "B"
        /// matches, but "AB" does not.
        /// </summary>
        private bool ContainsQueryValue(object pRecordValue, object pCompareValue)
        {
            if (pRecordValue == null || pCompareValue == null) return false;

            string recordValue = QueryInfo.NormalizePortableValue(pRecordValue);
            if (string.IsNullOrEmpty(recordValue)) return false;

            // Empty items are skipped, so an empty entry in the query list never matches an empty
            // record.
            foreach (var item in QueryInfo.NormalizePortableValues(pCompareValue))
            {
                if (string.IsNullOrEmpty(item)) continue;

                if (string.Equals(recordValue, item, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the field names in TableInfo order, or null when no field list is defined.
        /// </summary>
        public string[] GetTableFields()
        {
            if (this.TableInfo == null || this.TableInfo.Fields == null) return null;
            string[] vFields = this.TableInfo.Fields.Select(p => p.Name).ToArray();
            return vFields;
        }

        /// <summary>
        /// Rows are merged into the existing store unless bReset is set. Returns false without
        /// reading rows when there are no fields or no table.
        /// </summary>
        public bool SaveDataTable( DataTable pTable, bool bReset )
        {
            if (TableInfo == null || TableInfo.Fields == null ||  TableInfo.Fields.Count < 1) return false;
            // The reset happens before the null-table check, so a reset call with a null table
            // still clears the store.
            if (bReset) ElmInfos = new Dictionary<string, ElementInfo>();
            if (pTable == null) return false;
            if (ElmInfos == null) ElmInfos = new Dictionary<string, ElementInfo>();

            int nCount = pTable.Rows.Count;
            List<FieldInfo> fInfos = TableInfo.Fields;
            for( int i = 0; i < nCount; i++ )
            {
                DataRow dgRow = pTable.Rows[i];
                // Every row is read by an "ID" column, so the DataTable must have one. Rows whose
                // ID is empty are skipped.
                string sID = Utl.StringHandling.DBObj2Str(dgRow["ID"]);
                if (string.IsNullOrEmpty(sID)) continue;
                // A repeated ID reuses the same element, so a later row overwrites earlier values
                // field by field.
                if (!ElmInfos.ContainsKey(sID)) ElmInfos[sID] = new ElementInfo();
                if (ElmInfos[sID] == null) ElmInfos[sID] = new ElementInfo();
                if (ElmInfos[sID].ElmInfo == null) ElmInfos[sID].ElmInfo = new Dictionary<string, object>();
                foreach( var x in fInfos )
                {
                    // Only fields defined in TableInfo that also exist as columns are copied;
                    // other columns are ignored.
                    if (!pTable.Columns.Contains(x.Name)) continue;
                    ElmInfos[sID].ElmInfo[x.Name] = dgRow[x.Name];
                }
            }
            return true;
        }

        /// <summary>
        /// Returns null when no fields are defined. Otherwise the table always has its columns,
        /// even when no rows qualify.
        /// </summary>
        public DataTable GetDataTable(HashSet<string> pIDSet = null)
        {
            if (TableInfo == null || TableInfo.Fields == null || TableInfo.Fields.Count < 1) return null;

            DataTable dgTable = new DataTable();
            // ID comes first as a string column, followed by one column per named field using its
            // declared type and its alias as caption.
            dgTable.Columns.Add("ID",typeof(string));
            for( int i = 0; i < TableInfo.Fields.Count; i++ )
            {
                FieldInfo fInfo = TableInfo.Fields[i];
                if (string.IsNullOrEmpty(fInfo.Name)) continue;
                DataColumn dgColumn = dgTable.Columns.Add(fInfo.Name, fInfo.GetFieldType());
                if (!string.IsNullOrEmpty(fInfo.Alias)) dgColumn.Caption = fInfo.Alias;
            }

            try
            {
                if (ElmInfos != null && ElmInfos.Count > 0)
                {
                    foreach (var x in ElmInfos)
                    {
                        if (x.Value == null) continue;
                        Dictionary<string, object> vInfo = x.Value.ElmInfo;
                        if (vInfo == null || vInfo.Count < 1) continue;
                        string sID = x.Key;
                        if (string.IsNullOrEmpty(sID)) continue;
                        // A null ID set exports every element; an empty set exports none.
                        if (pIDSet != null)
                        {
                            if (!pIDSet.Contains(sID)) continue;
                        }

                        DataRow dgRow = dgTable.NewRow();
                        dgRow["ID"] = sID;
                        foreach (var y in vInfo)
                        {
                            // Attributes with no matching column are left out.
                            if (!dgTable.Columns.Contains(y.Key)) continue;
                            // Null or whitespace values become DBNull rather than a default, so
                            // blanks stay empty in typed columns.
                            if (y.Value == null || string.IsNullOrWhiteSpace(y.Value.ToString()))
                            {
                                dgRow[y.Key] = DBNull.Value;
                                continue;
                            }
                            Type dFieldType = dgTable.Columns[y.Key].DataType;
                            string sValue = y.Value.ToString();
                            // Double, int and bool columns are parsed from the value's text with
                            // defaults 0.0, 0 and false. Other column types take the stored object
                            // as it is.
                            if (dFieldType == typeof(double))
                            {
                                dgRow[y.Key] = Utl.StringHandling.Str2Dbl(sValue, 0.0);
                            }
                            else if (dFieldType == typeof(int))
                            {
                                dgRow[y.Key] = Utl.StringHandling.Str2Int(sValue, 0);
                            }
                            else if (dFieldType == typeof(bool))
                            {
                                dgRow[y.Key] = Utl.StringHandling.Str2Bool(sValue, false);
                            }
                            else
                            {
                                dgRow[y.Key] = y.Value;
                            }
                        }
                        dgTable.Rows.Add(dgRow);
                    }
                }
            }
            catch { }
            // Any exception raised while filling rows is swallowed inside the try, so the table is
            // returned holding whatever rows were added before it.
            return dgTable;
        }

        /// <summary>
        /// Drops this field's value from every stored element. Elements that lack the field are
        /// left unchanged.
        /// </summary>
        public void RemoveField( string sField )
        {
            if (ElmInfos == null) return;
            foreach( var x in ElmInfos )
            {
                ElementInfo vInfo = x.Value;
                if (vInfo == null || vInfo.ElmInfo == null || vInfo.ElmInfo.Count < 1) continue;
                vInfo.ElmInfo.Remove(sField);
            }
        }

    }
}
