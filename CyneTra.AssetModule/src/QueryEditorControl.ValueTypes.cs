/*
 * Works out each query field's value type and the candidate values offered for it, and converts
 * between the value editors and the raw compare string. GetValueType tries the Risk, inspection,
 * digital twin, RUL and info table resolvers in turn; each returns None unless the context's data
 * source matches, and m_pValueTypes is the last fallback. GetUniqueValuesFromRecords reads a field
 * from typed records by reflection, formats each value with AddFormattedValue into a
 * case-insensitive set, may stop early at the sample limits, and orders the result with
 * SortValues. GetCompareValue joins checked values with commas, quoting with QuoteValue where
 * needed, and SetCheckedCompareValues reads such a string back through SplitCompareValues and
 * NormalizeValue. The designer layout and disposal for the control are also here.
 */
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Registrator;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using CyneTra.Application;
using CyneTra.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Editing;

namespace CyneTra.AssetModule
{
    public partial class QueryEditorControl : UserControl, IMessageFilter
    {
        /// <summary>
        /// Reads the value as invariant text and, if that parses as a double, returns the double's
        /// own invariant text, so a decimal 2.50 becomes "2.5" and an int 5 stays "5"; text that
        /// does not parse is returned trimmed. The fallback calls ToString on the value itself, so
        /// a non-null value is expected.
        /// </summary>
        private string FormatRawNumber(object pValue)
        {
            if (double.TryParse(Convert.ToString(pValue, CultureInfo.InvariantCulture),
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out double dbValue))
            {
                return dbValue.ToString(CultureInfo.InvariantCulture);
            }

            return pValue.ToString()?.Trim() ?? "";
        }

        /// <summary>
        /// Looks up a public "Output" property by reflection and accepts it only as a
        /// List&lt;Dictionary&lt;string, float&gt;&gt;; only the first dictionary is consulted.
        /// Returns the boxed float, or null for a null record, a missing or differently typed
        /// property, an empty list or an absent key.
        /// </summary>
        private object TryGetDigitalTwinOutputValue(object pRecord, string sField)
        {
            PropertyInfo pOutputProperty = pRecord?.GetType().GetProperty("Output");
            if (!(pOutputProperty?.GetValue(pRecord) is List<Dictionary<string, float>> pOutputs)) return null;
            if (pOutputs.Count < 1 || !pOutputs[0].ContainsKey(sField)) return null;

            return pOutputs[0][sField];
        }

        /// <summary>
        /// The "Summary" property must be a double[]; the helper maps the field name to a position
        /// in that array, and any index outside the array, including -1, yields null instead of
        /// throwing.
        /// </summary>
        private object TryGetDigitalTwinSummaryValue(
            object pRecord,
            string sField,
            bool bIsWater,
            int nAssetType)
        {
            PropertyInfo pSummaryProperty = pRecord?.GetType().GetProperty("Summary");
            if (!(pSummaryProperty?.GetValue(pRecord) is double[] pSummary)) return null;

            int nIndex = GetSummaryFieldIndex(bIsWater, nAssetType, sField);
            if (nIndex < 0 || nIndex >= pSummary.Length) return null;

            return pSummary[nIndex];
        }

        private int GetSummaryFieldIndex(bool bIsWater, int nAssetType, string sFieldName)
        {
            return CyneTra.Core.Info.DigitalTwinQueryFieldHelper.GetSummaryFieldIndex(
                bIsWater,
                nAssetType,
                sFieldName);
        }

        /// <summary>
        /// Treats the asset set as water when no registration info is loaded, and passes
        /// m_pContext.AssetType to the helper as it stands, without the GetFieldAssetType mapping
        /// used in GetDigitalTwinFieldValueType.
        /// </summary>
        private bool IsDigitalTwinSummaryField(string sField)
        {
            bool bIsWater = CyneTra.Application.AssetService.GetInstance().AssetRegInfo?.IsWater() ?? true;
            return CyneTra.Core.Info.DigitalTwinQueryFieldHelper.IsSummaryField(
                bIsWater,
                m_pContext.AssetType,
                sField);
        }

        /// <summary>
        /// The property is found on the static type T, not on each record's runtime type, matching
        /// the name case-insensitively; null records or an unknown property give null. An explicit
        /// nFieldValueType wins over the type inferred from the property, but bool and enum
        /// properties return a fixed list at once without reading any record.
        /// </summary>
        private QueryValueCandidateResult GetUniqueValuesFromRecords<T>(
            IEnumerable<T> pRecords,
            string sField,
            CyneTra.Core.Info.QueryValueType nFieldValueType = CyneTra.Core.Info.QueryValueType.None,
            bool bLoadAllValues = false)
        {
            if (pRecords == null) return null;

            PropertyInfo pProperty = typeof(T).GetProperty(
                sField,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (pProperty == null) return null;

            CyneTra.Core.Info.QueryValueType nValueType = nFieldValueType == CyneTra.Core.Info.QueryValueType.None
                ? GetQueryValueType(pProperty.PropertyType)
                : nFieldValueType;

            // Checked before the value type is used, so a bool property always yields the Boolean
            // list even when a different nFieldValueType was passed in.
            if (IsBooleanType(pProperty.PropertyType))
                return new QueryValueCandidateResult { ValueType = CyneTra.Core.Info.QueryValueType.Boolean, Values = GetBooleanValues() };

            Type pEnumType = GetEnumType(pProperty.PropertyType);
            if (pEnumType != null)
            {
                return new QueryValueCandidateResult
                {
                    ValueType = CyneTra.Core.Info.QueryValueType.Enum,
                    Values = Enum.GetNames(pEnumType).ToList(),
                    IsCategoricalValues = true
                };
            }

            // Case-insensitive, so "Main" and "MAIN" collapse into whichever spelling was seen
            // first.
            HashSet<string> pValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int nRows = 0;
            foreach (T pRecord in pRecords)
            {
                // Null records still count as rows, so they use up the row limit even though they
                // add no value.
                nRows++;
                if (pRecord == null) continue;

                object pValue = pProperty.GetValue(pRecord);
                AddFormattedValue(pValues, pValue, nValueType);

                // Checked after every record, so sampling stops as soon as either the
                // distinct-value limit or the row limit is reached; IsSampleValues tells the
                // caller the list may be incomplete. With bLoadAllValues the whole sequence is
                // read.
                bool bReachedSampleLimit = pValues.Count >= SampleValueLimit || nRows >= SampleRowLimit;
                if (!bLoadAllValues && bReachedSampleLimit)
                {
                    return new QueryValueCandidateResult
                    {
                        ValueType = nValueType,
                        Values = SortValues(pValues.ToList(), nValueType),
                        IsSampleValues = true
                    };
                }
            }

            return new QueryValueCandidateResult
            {
                ValueType = nValueType,
                Values = SortValues(pValues.ToList(), nValueType)
            };
        }

        private bool IsBooleanType(Type pType)
        {
            // Unwrapping Nullable<T> lets a bool? property count as Boolean as well.
            pType = Nullable.GetUnderlyingType(pType) ?? pType;
            return pType == typeof(bool);
        }

        private Type GetEnumType(Type pType)
        {
            pType = Nullable.GetUnderlyingType(pType) ?? pType;
            return pType.IsEnum ? pType : null;
        }

        private List<string> GetBooleanValues()
        {
            // Returned in this fixed order and never passed through SortValues.
            return new List<string> { "True", "False" };
        }

        /// <summary>
        /// Keeps m_pCategoricalValueFields in step with the latest result for a field: it is added
        /// when the values are categorical and removed otherwise. Keys go through
        /// NormalizeAdvancedFieldName, so lookups must normalize the same way; a blank field or
        /// null result leaves the set unchanged.
        /// </summary>
        private void TrackCategoricalValueField(string sField, QueryValueCandidateResult pResult)
        {
            if (string.IsNullOrWhiteSpace(sField) || pResult == null) return;

            string sFieldName = NormalizeAdvancedFieldName(sField);
            if (pResult.IsCategoricalValues)
                m_pCategoricalValueFields.Add(sFieldName);
            else
                m_pCategoricalValueFields.Remove(sFieldName);
        }

        /// <summary>
        /// Numeric ArcGIS field types map to Number and strings to Enum, meaning a list of discrete
        /// values; any type not listed, such as a geometry or blob field, maps to None.
        /// </summary>
        private CyneTra.Core.Info.QueryValueType GetQueryValueType(FieldType nFieldType)
        {
            switch (nFieldType)
            {
                case FieldType.SmallInteger:
                case FieldType.Integer:
                case FieldType.Single:
                case FieldType.Double:
                    return CyneTra.Core.Info.QueryValueType.Number;
                case FieldType.Date:
                    return CyneTra.Core.Info.QueryValueType.Date;
                case FieldType.String:
                    return CyneTra.Core.Info.QueryValueType.Enum;
                default:
                    return CyneTra.Core.Info.QueryValueType.None;
            }
        }

        /// <summary>
        /// Order matters: Boolean is tested before the nullable unwrap and the other checks. Any
        /// type that is not date, enum or one of the listed numeric types, including string, falls
        /// through to Enum; a null type gives None.
        /// </summary>
        private CyneTra.Core.Info.QueryValueType GetQueryValueType(Type pType)
        {
            if (pType == null) return CyneTra.Core.Info.QueryValueType.None;
            if (IsBooleanType(pType)) return CyneTra.Core.Info.QueryValueType.Boolean;

            pType = Nullable.GetUnderlyingType(pType) ?? pType;
            if (pType == typeof(DateTime)) return CyneTra.Core.Info.QueryValueType.Date;
            if (pType.IsEnum) return CyneTra.Core.Info.QueryValueType.Enum;

            if (pType == typeof(byte) || pType == typeof(sbyte) || pType == typeof(short) ||
                pType == typeof(ushort) || pType == typeof(int) || pType == typeof(uint) ||
                pType == typeof(long) || pType == typeof(ulong) || pType == typeof(float) ||
                pType == typeof(double) || pType == typeof(decimal))
                return CyneTra.Core.Info.QueryValueType.Number;

            return CyneTra.Core.Info.QueryValueType.Enum;
        }

        /// <summary>
        /// Accepts the same field types that GetQueryValueType(FieldType) maps to Number, Date or
        /// Enum.
        /// </summary>
        private bool CanListArcGisFieldValues(Field pField)
        {
            if (pField == null) return false;

            return pField.FieldType == FieldType.SmallInteger ||
                pField.FieldType == FieldType.String ||
                pField.FieldType == FieldType.Integer ||
                pField.FieldType == FieldType.Single ||
                pField.FieldType == FieldType.Double ||
                pField.FieldType == FieldType.Date;
        }

        /// <summary>
        /// Adds one display string per value to the set; null, DBNull and geometries are ignored.
        /// Dates use fixed invariant patterns chosen by value type, and other IFormattable values
        /// use the invariant culture, so a double 1.5 becomes "1.5" whatever the user's locale.
        /// Results that are empty after trimming are dropped.
        /// </summary>
        private void AddFormattedValue(
            HashSet<string> pValues,
            object pValue,
            CyneTra.Core.Info.QueryValueType nValueType)
        {
            if (pValue == null || pValue == DBNull.Value) return;
            if (pValue is ArcGIS.Core.Geometry.Geometry) return;

            string sValue;
            if (pValue is DateTime dtValue)
            {
                switch (nValueType)
                {
                    case CyneTra.Core.Info.QueryValueType.DateOnly:
                        sValue = dtValue.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;
                    case CyneTra.Core.Info.QueryValueType.TimeOnly:
                        sValue = dtValue.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                        break;
                    default:
                        sValue = dtValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        break;
                }
            }
            else
            {
                IFormattable pFormattable = pValue as IFormattable;
                sValue = pFormattable == null
                    ? pValue.ToString().Trim()
                    : pFormattable.ToString(null, CultureInfo.InvariantCulture).Trim();
            }

            if (!string.IsNullOrWhiteSpace(sValue)) pValues.Add(sValue);
        }

        /// <summary>
        /// Number values are ordered by what Str2Dbl returns, so where it parses them "9" comes
        /// before "10", which plain text order would reverse; equal numbers are then ordered by
        /// text. Date-like values that DateTime.TryParse cannot read sort last through
        /// DateTime.MaxValue, and a time-only string parses to that time on the current date, so
        /// such values order by time.
        /// </summary>
        private List<string> SortValues(List<string> pValues, CyneTra.Core.Info.QueryValueType nValueType)
        {
            if (pValues == null || pValues.Count < 1) return new List<string>();

            switch (nValueType)
            {
                case CyneTra.Core.Info.QueryValueType.Number:
                    return pValues
                        .OrderBy(p => CyneTra.Core.Utl.StringHandling.Str2Dbl(p))
                        .ThenBy(p => p)
                        .ToList();
                case CyneTra.Core.Info.QueryValueType.Date:
                case CyneTra.Core.Info.QueryValueType.DateOnly:
                case CyneTra.Core.Info.QueryValueType.TimeOnly:
                    return pValues
                        .OrderBy(p => DateTime.TryParse(p, out DateTime dt) ? dt : DateTime.MaxValue)
                        .ThenBy(p => p)
                        .ToList();
                default:
                    return pValues.OrderBy(p => p).ToList();
            }
        }

        private CyneTra.Core.Info.QueryValueType GetValueType(string sField)
        {
            // The resolvers run in a fixed order and the first non-None result wins; since each
            // checks the data source first, in practice the resolver for the current data source
            // decides.
            CyneTra.Core.Info.QueryValueType nRiskValueType = GetRiskFieldValueType(sField);
            if (nRiskValueType != CyneTra.Core.Info.QueryValueType.None) return nRiskValueType;

            CyneTra.Core.Info.QueryValueType nInspectionValueType = GetInspectionFieldValueType(sField);
            if (nInspectionValueType != CyneTra.Core.Info.QueryValueType.None) return nInspectionValueType;

            CyneTra.Core.Info.QueryValueType nDtValueType = GetDigitalTwinFieldValueType(sField);
            if (nDtValueType != CyneTra.Core.Info.QueryValueType.None) return nDtValueType;

            CyneTra.Core.Info.QueryValueType nRulValueType = GetRulFieldValueType(sField);
            if (nRulValueType != CyneTra.Core.Info.QueryValueType.None) return nRulValueType;

            CyneTra.Core.Info.QueryValueType nInfoTableValueType = GetInfoTableFieldValueType(sField);
            if (nInfoTableValueType != CyneTra.Core.Info.QueryValueType.None) return nInfoTableValueType;

            return !string.IsNullOrWhiteSpace(sField) && m_pValueTypes.TryGetValue(sField, out CyneTra.Core.Info.QueryValueType nValueType)
                ? nValueType
                : CyneTra.Core.Info.QueryValueType.None;
        }

        private CyneTra.Core.Info.QueryValueType GetRiskFieldValueType(string sField)
        {
            // Risk level fields are reported as Enum before reflection on RiskResult, so their
            // declared property type is not used.
            if (m_pContext?.DataSourceType != CyneTra.Core.Rehab.DataSourceType.Risk || string.IsNullOrWhiteSpace(sField))
                return CyneTra.Core.Info.QueryValueType.None;

            if (GetRiskLevelValues(sField) != null)
                return CyneTra.Core.Info.QueryValueType.Enum;

            PropertyInfo pProperty = typeof(CyneTra.Core.Risk.RiskResult).GetProperty(
                sField,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            return pProperty == null ? CyneTra.Core.Info.QueryValueType.None : GetQueryValueType(pProperty.PropertyType);
        }

        /// <summary>
        /// Output fields and summary fields are always Number, matching the float and double
        /// storage read in TryGetDigitalTwinOutputValue and TryGetDigitalTwinSummaryValue. Other
        /// fields are typed from a public property of the record class chosen for the asset type.
        /// </summary>
        private CyneTra.Core.Info.QueryValueType GetDigitalTwinFieldValueType(string sField)
        {
            if (m_pContext?.DataSourceType != CyneTra.Core.Rehab.DataSourceType.DigitalTwin || string.IsNullOrWhiteSpace(sField))
                return CyneTra.Core.Info.QueryValueType.None;

            CyneTra.Core.Info.AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return CyneTra.Core.Info.QueryValueType.None;

            bool bIsWater = pAssetRegInfo.IsWater();
            // The mapped asset type is used both by the summary helper and by
            // GetDigitalTwinRecordType, so the two agree on which asset is meant.
            int nAssetType = pAssetRegInfo.GetFieldAssetType(m_pContext.AssetType, m_pContext.FieldType);
            if (CyneTra.Core.Info.DigitalTwinQueryFieldHelper.IsOutputField(sField) ||
                CyneTra.Core.Info.DigitalTwinQueryFieldHelper.IsSummaryField(bIsWater, nAssetType, sField))
                return CyneTra.Core.Info.QueryValueType.Number;

            Type pRecordType = GetDigitalTwinRecordType(bIsWater, nAssetType);
            PropertyInfo pProperty = pRecordType?.GetProperty(
                sField,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            return pProperty == null ? CyneTra.Core.Info.QueryValueType.None : GetQueryValueType(pProperty.PropertyType);
        }

        /// <summary>
        /// Casts the number to the water or sewer asset enum depending on bIsWater; a number
        /// matching no case returns null, which makes the field's type None.
        /// </summary>
        private Type GetDigitalTwinRecordType(bool bIsWater, int nAssetType)
        {
            if (bIsWater)
            {
                switch ((CyneTra.Core.Common.WaterAssetType)nAssetType)
                {
                    case CyneTra.Core.Common.WaterAssetType.Junction:
                        return typeof(CyneTra.Core.Water.Junction);
                    case CyneTra.Core.Common.WaterAssetType.Tank:
                        return typeof(CyneTra.Core.Water.Tank);
                    case CyneTra.Core.Common.WaterAssetType.Reservoir:
                        return typeof(CyneTra.Core.Water.Reservoir);
                    case CyneTra.Core.Common.WaterAssetType.Pipe:
                        return typeof(CyneTra.Core.Water.Pipe);
                    case CyneTra.Core.Common.WaterAssetType.Pump:
                        return typeof(CyneTra.Core.Water.Pump);
                    case CyneTra.Core.Common.WaterAssetType.Valve:
                        return typeof(CyneTra.Core.Water.Valve);
                }
            }
            else
            {
                switch ((CyneTra.Core.Common.SewerAssetType)nAssetType)
                {
                    case CyneTra.Core.Common.SewerAssetType.Junction:
                        return typeof(CyneTra.Core.SWMM.Junction);
                    case CyneTra.Core.Common.SewerAssetType.Outfall:
                        return typeof(CyneTra.Core.SWMM.Outfall);
                    case CyneTra.Core.Common.SewerAssetType.Divider:
                        return typeof(CyneTra.Core.SWMM.Divider);
                    case CyneTra.Core.Common.SewerAssetType.Storage:
                        return typeof(CyneTra.Core.SWMM.Storage);
                    case CyneTra.Core.Common.SewerAssetType.Conduit:
                        return typeof(CyneTra.Core.SWMM.Conduit);
                    case CyneTra.Core.Common.SewerAssetType.Pump:
                        return typeof(CyneTra.Core.SWMM.Pump);
                    case CyneTra.Core.Common.SewerAssetType.Orifice:
                        return typeof(CyneTra.Core.SWMM.Orifice);
                    case CyneTra.Core.Common.SewerAssetType.Weir:
                        return typeof(CyneTra.Core.SWMM.Weir);
                    case CyneTra.Core.Common.SewerAssetType.Outlet:
                        return typeof(CyneTra.Core.SWMM.Outlet);
                    case CyneTra.Core.Common.SewerAssetType.Subcatchment:
                        return typeof(CyneTra.Core.SWMM.Subcatchment);
                    case CyneTra.Core.Common.SewerAssetType.Raingage:
                        return typeof(CyneTra.Core.SWMM.Raingage);
                }
            }

            return null;
        }

        private CyneTra.Core.Info.QueryValueType GetRulFieldValueType(string sField)
        {
            if (m_pContext?.DataSourceType != CyneTra.Core.Rehab.DataSourceType.RUL || string.IsNullOrWhiteSpace(sField))
                return CyneTra.Core.Info.QueryValueType.None;

            // A field name is matched case-insensitively against public instance properties of
            // RULResult.
            PropertyInfo pProperty = typeof(CyneTra.Core.Rehab.RULResult).GetProperty(
                sField,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            return pProperty == null ? CyneTra.Core.Info.QueryValueType.None : GetQueryValueType(pProperty.PropertyType);
        }

        private CyneTra.Core.Info.QueryValueType GetInfoTableFieldValueType(string sField)
        {
            if (m_pContext?.DataSourceType != CyneTra.Core.Rehab.DataSourceType.InfoTable || string.IsNullOrWhiteSpace(sField))
                return CyneTra.Core.Info.QueryValueType.None;
            // Asset id fields are always offered as a list of discrete values, before the table's
            // field metadata is looked at.
            if (CyneTra.Core.Info.InfoTable.IsAssetIdQueryField(sField))
                return CyneTra.Core.Info.QueryValueType.Enum;

            // The field's metadata comes from the info table loaded for the current asset type,
            // matched by name ignoring case, and its field type is converted through
            // GetQueryValueType.
            CyneTra.Core.Info.InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(m_pContext.AssetType);
            CyneTra.Core.Info.FieldInfo pFieldInfo = pInfoTable?.TableInfo?.Fields?.FirstOrDefault(
                p => string.Equals(p.Name, sField, StringComparison.OrdinalIgnoreCase));
            return pFieldInfo == null ? CyneTra.Core.Info.QueryValueType.None : GetQueryValueType(pFieldInfo.GetFieldType());
        }

        private void UpdateVisibility()
        {
            UpdateQueryModeVisibility();
        }

        private void UpdateQueryModeVisibility()
        {
            // The advanced panel is always shown, and the minimum size matches the one set in
            // InitializeComponent before the controls are laid out again.
            if (pnlAdvancedQuery != null) pnlAdvancedQuery.Visible = true;

            MinimumSize = new Size(425, 96);
            LayoutControls();
        }

        private bool IsAdvancedQueryMode()
        {
            // Always true, so every caller takes the advanced-query path.
            return true;
        }

        private void UpdateValueVisibility(
            ComboBoxEdit pOperation,
            ComboBoxEdit pSingleValue,
            CheckedComboBoxEdit pMultiValue,
            bool bVisible)
        {
            // Compares SelectedIndex with CompareFieldOperation values, so the operation combo's
            // items must be in that enum's order.
            bool bNoValueOperation = pOperation.SelectedIndex == (int)CyneTra.Core.Info.CompareFieldOperation.IsNull
                || pOperation.SelectedIndex == (int)CyneTra.Core.Info.CompareFieldOperation.IsNotNull;
            // In and NotIn use the multi-value editor only when it has items; with an empty list
            // the single editor is shown instead. IsNull and IsNotNull hide both, and bVisible
            // false hides both as well.
            bool bMultiValues = bVisible
                && (pOperation.SelectedIndex == (int)CyneTra.Core.Info.CompareFieldOperation.In
                    || pOperation.SelectedIndex == (int)CyneTra.Core.Info.CompareFieldOperation.NotIn)
                && pMultiValue.Properties.Items.Count > 0;

            pSingleValue.Visible = bVisible && !bMultiValues && !bNoValueOperation;
            pMultiValue.Visible = bMultiValues;
        }

        private string GetCompareValue(
            string sField,
            ComboBoxEdit pSingleValue,
            CheckedComboBoxEdit pMultiValue)
        {
            // In single mode a chosen list item gives its raw value, and the sample-notice and
            // load-all entries give an empty string; typed text is resolved through
            // NormalizeCompareInput.
            if (!pMultiValue.Visible)
            {
                QueryValueDisplayItem pSelectedItem = pSingleValue.SelectedItem as QueryValueDisplayItem;
                if (pSelectedItem != null)
                {
                    if (pSelectedItem.IsSampleNotice || pSelectedItem.IsLoadAllValues) return "";

                    return pSelectedItem.RawValue;
                }

                return NormalizeCompareInput(
                    sField,
                    pSingleValue.Text,
                    pSingleValue.Properties.Items.Cast<object>());
            }

            List<string> pValues = new List<string>();
            for (int i = 0; i < pMultiValue.Properties.Items.Count; i++)
            {
                // Checked raw values are joined with ","; a value that contains a comma or starts
                // with a quote is single-quoted so SplitCompareValues reads it back whole.
                if (pMultiValue.Properties.Items[i].CheckState != CheckState.Checked) continue;

                string sRawValue = GetItemRawValue(pMultiValue.Properties.Items[i].Value ?? pMultiValue.Properties.Items[i]);
                pValues.Add(sRawValue.Contains(",") || sRawValue.StartsWith("'") ? QuoteValue(sRawValue) : sRawValue);
            }

            // For checked items "A" and "B,C" the result is "A,'B,C'".
            return string.Join(",", pValues);
        }

        /// <summary>
        /// Sample-notice and load-all entries map to an empty string; any other object uses its
        /// ToString, and null gives an empty string.
        /// </summary>
        private string GetItemRawValue(object pItem)
        {
            QueryValueDisplayItem pDisplayItem = pItem as QueryValueDisplayItem;
            if (pDisplayItem != null)
                return pDisplayItem.IsSampleNotice || pDisplayItem.IsLoadAllValues ? "" : pDisplayItem.RawValue;

            return pItem?.ToString() ?? "";
        }

        /// <summary>
        /// Selects the first item whose raw value or display text equals the value after both are
        /// normalized, ignoring case, so "'O''K'" selects an item whose raw value is "O'K". A blank
        /// value or no match leaves the current selection as it is.
        /// </summary>
        private void SetSingleCompareValue(ComboBoxEdit pSingleValue, string sValue)
        {
            if (pSingleValue == null || string.IsNullOrWhiteSpace(sValue)) return;

            string sTargetValue = NormalizeValue(sValue);
            foreach (object pItem in pSingleValue.Properties.Items)
            {
                QueryValueDisplayItem pDisplayItem = pItem as QueryValueDisplayItem;
                if (pDisplayItem == null || pDisplayItem.IsSampleNotice || pDisplayItem.IsLoadAllValues) continue;

                if (string.Equals(NormalizeValue(pDisplayItem.RawValue), sTargetValue, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(NormalizeValue(pDisplayItem.DisplayText), sTargetValue, StringComparison.OrdinalIgnoreCase))
                {
                    pSingleValue.SelectedItem = pItem;
                    return;
                }
            }
        }

        /// <summary>
        /// Typed text equal to the sample notice or load-all text gives an empty string. Text
        /// matching a list item's display text or raw value, ignoring case, is replaced by that
        /// item's raw value; anything else is returned trimmed.
        /// </summary>
        private string NormalizeCompareInput(string sField, string sText, IEnumerable<object> pItems)
        {
            if (string.IsNullOrWhiteSpace(sText)) return "";

            string sValue = sText.Trim();
            if (string.Equals(sValue, FloatingPointSampleNotice, StringComparison.OrdinalIgnoreCase)) return "";
            if (string.Equals(sValue, LoadAllValuesText, StringComparison.OrdinalIgnoreCase)) return "";

            foreach (object pItem in pItems ?? Enumerable.Empty<object>())
            {
                QueryValueDisplayItem pDisplayItem = pItem as QueryValueDisplayItem;
                if (pDisplayItem == null || pDisplayItem.IsSampleNotice || pDisplayItem.IsLoadAllValues) continue;
                if (!string.Equals(pDisplayItem.DisplayText, sValue, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(pDisplayItem.RawValue, sValue, StringComparison.OrdinalIgnoreCase)) continue;

                return pDisplayItem.RawValue;
            }

            // For digital twin output and summary fields only the first space-separated token is
            // kept when it parses as a number, so "12.5 (3 rows)" gives "12.5".
            if (m_pContext.DataSourceType == CyneTra.Core.Rehab.DataSourceType.DigitalTwin &&
                (CyneTra.Core.Info.DigitalTwinQueryFieldHelper.IsOutputField(sField) || IsDigitalTwinSummaryField(sField)))
            {
                string sHeaderValue = sValue.Split(
                    new[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(sHeaderValue) &&
                    double.TryParse(
                        sHeaderValue,
                        NumberStyles.Float,
                        CultureInfo.InvariantCulture,
                        out double dbValue))
                {
                    return dbValue.ToString(CultureInfo.InvariantCulture);
                }
            }

            return sValue;
        }

        /// <summary>
        /// Every item's check state is rewritten, so earlier checks are cleared; an item is checked
        /// when its raw value or display text matches a split value after normalization, ignoring
        /// case. The load-all entry is always unchecked.
        /// </summary>
        private void SetCheckedCompareValues(CheckedComboBoxEdit pCombo, string sValues)
        {
            HashSet<string> pValues = new HashSet<string>(
                SplitCompareValues(sValues).Select(p => NormalizeValue(p)),
                StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < pCombo.Properties.Items.Count; i++)
            {
                object pItem = pCombo.Properties.Items[i].Value ?? pCombo.Properties.Items[i];
                QueryValueDisplayItem pDisplayItem = pItem as QueryValueDisplayItem;
                if (pDisplayItem != null && pDisplayItem.IsLoadAllValues)
                {
                    pCombo.Properties.Items[i].CheckState = CheckState.Unchecked;
                    continue;
                }

                string sRawValue = NormalizeValue(GetItemRawValue(pItem));
                string sDisplayText = NormalizeValue(pCombo.Properties.Items[i].ToString());
                pCombo.Properties.Items[i].CheckState =
                    pValues.Contains(sRawValue) || pValues.Contains(sDisplayText)
                        ? CheckState.Checked
                        : CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Yields trimmed items that keep their quotes; for "(A,'B,C','O''K')" it yields A, 'B,C'
        /// and 'O''K', which NormalizeValue turns into A, B,C and O'K. Only one outer pair of
        /// parentheses is stripped, and a quote that is never closed keeps the rest of the string
        /// in one item.
        /// </summary>
        private IEnumerable<string> SplitCompareValues(string sValues)
        {
            if (string.IsNullOrWhiteSpace(sValues)) yield break;

            string sList = sValues.Trim();
            if (sList.StartsWith("(") && sList.EndsWith(")") && sList.Length > 1)
                sList = sList.Substring(1, sList.Length - 2);

            // A comma inside a value that starts with a single quote does not end the value.
            int nStart = 0;
            bool bInQuote = false;
            for (int i = 0; i <= sList.Length; i++)
            {
                if (i == sList.Length || (!bInQuote && sList[i] == ','))
                {
                    string sItem = sList.Substring(nStart, i - nStart);
                    if (!string.IsNullOrWhiteSpace(sItem)) yield return sItem.Trim();
                    nStart = i + 1;
                }
                else if (sList[i] == '\'')
                {
                    // A doubled quote inside a quoted item is an escaped quote and is skipped; a
                    // quote opens a quoted item only when nothing but whitespace comes before it
                    // in that item.
                    if (bInQuote && i + 1 < sList.Length && sList[i + 1] == '\'') i++;
                    else if (bInQuote) bInQuote = false;
                    else if (string.IsNullOrWhiteSpace(sList.Substring(nStart, i - nStart))) bInQuote = true;
                }
            }
        }

        /// <summary>
        /// Trims, strips one matching pair of single or double quotes, then turns every doubled
        /// single quote into one; the Length guard keeps a lone quote character as it is. The
        /// unescaping also applies to unquoted text.
        /// </summary>
        private string NormalizeValue(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue)) return "";

            sValue = sValue.Trim();
            if (((sValue.StartsWith("'") && sValue.EndsWith("'")) ||
                (sValue.StartsWith("\"") && sValue.EndsWith("\""))) && sValue.Length > 1)
                sValue = sValue.Substring(1, sValue.Length - 2);

            return sValue.Replace("''", "'");
        }

        /// <summary>
        /// The inverse of NormalizeValue for single-quoted text: "O'K" becomes "'O''K'", and a null
        /// value becomes an empty quoted string.
        /// </summary>
        private string QuoteValue(string sValue)
        {
            if (sValue == null) return "''";

            return "'" + sValue.Replace("'", "''") + "'";
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose, not from a finalizer,
            // and the base class is disposed after them.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Lays out a 545 by 214 control whose panel holds the filter control at width 471 and the
        /// 58-wide Validate button at x 477, so the button sits to the right of the filter. Both
        /// are anchored so the filter stretches and the button stays at the top right as the
        /// control resizes.
        /// </summary>
        private void InitializeComponent()
        {
            btnValidate = new SimpleButton();
            pnlAdvancedQuery = new Panel();
            filterAdvancedQuery = new FilterControl();
            pnlAdvancedQuery.SuspendLayout();
            SuspendLayout();
            // 
            // btnValidate
            // 
            btnValidate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnValidate.Location = new Point(477, 0);
            btnValidate.Name = "btnValidate";
            btnValidate.AccessibleName = "EditQueryValidateButton";
            btnValidate.Size = new Size(58, 27);
            btnValidate.TabIndex = 0;
            btnValidate.TabStop = false;
            btnValidate.Text = "Validate";
            // 
            // pnlAdvancedQuery
            // 
            pnlAdvancedQuery.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlAdvancedQuery.AutoScroll = false;
            pnlAdvancedQuery.Controls.Add(btnValidate);
            pnlAdvancedQuery.Controls.Add(filterAdvancedQuery);
            pnlAdvancedQuery.Location = new Point(0, 3);
            pnlAdvancedQuery.Name = "pnlAdvancedQuery";
            pnlAdvancedQuery.AccessibleName = "QueryConditionPanel";
            pnlAdvancedQuery.Size = new Size(545, 208);
            pnlAdvancedQuery.TabIndex = 1;
            // 
            // filterAdvancedQuery
            // 
            filterAdvancedQuery.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            filterAdvancedQuery.Location = new Point(0, 0);
            filterAdvancedQuery.Name = "filterAdvancedQuery";
            filterAdvancedQuery.AccessibleName = "QueryConditionFilter";
            filterAdvancedQuery.NodeSeparatorHeight = 2;
            filterAdvancedQuery.Size = new Size(471, 205);
            filterAdvancedQuery.TabIndex = 0;
            filterAdvancedQuery.UseMenuForOperandsAndOperators = true;
            // 
            // QueryEditorControl
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(pnlAdvancedQuery);
            MinimumSize = new Size(425, 96);
            Name = "QueryEditorControl";
            AccessibleName = "EditQueryEditor";
            Size = new Size(545, 214);
            pnlAdvancedQuery.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Forwards every filter change to HandleAdvancedFilterChanged.
        /// </summary>
        private void OnAdvancedFilterChanged(object sender, FilterChangedEventArgs e)
        {
            HandleAdvancedFilterChanged();
        }

        private int GetCriteriaNodeCount(CriteriaOperator pCriteria)
        {
            return CountCriteriaNodes(pCriteria);
        }

        private bool IsQueryableField(Field pField)
        {
            // Leaves out FID, OBJECTID and the context's ID field. The name comparison is
            // case-sensitive, and m_pContext must be set.
            return pField.Name != "FID" && pField.Name != "OBJECTID" && pField.Name != m_pContext.IDField;
        }
    }
}
