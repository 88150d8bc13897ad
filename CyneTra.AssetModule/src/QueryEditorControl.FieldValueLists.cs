/*
 * Builds the candidate value lists that the query editor offers for a field, and converts typed or
 * picked values into criteria text. Each source method (risk results, ArcGIS layers and standalone
 * tables, sewer inspections, digital twin model elements and info tables) picks its records from
 * the shared m_pContext (asset type, data source, condition/detail table flags, field type) and
 * returns a QueryValueCandidateResult. Fixed categorical lists are flagged IsCategoricalValues and
 * skip record scanning. Scanned lists hold distinct formatted strings compared case-insensitively.
 * Unless all values are requested, scanning stops at SampleValueLimit distinct values or
 * SampleRowLimit rows, and the result is flagged IsSampleValues.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.ArcGISNative;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.SWMM;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using TelraTec.Model;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Hosts query rule editing.
    /// </summary>
    public partial class QueryEditorControl : UserControl, IMessageFilter
    {
        /// <summary>
        /// Returns the logical complement of a comparison, so each operation in the switch maps to
        /// its partner and back again. An ordered comparison flips to the opposite side including
        /// equality: NOT (x &lt; 5) becomes x &gt;= 5, and NOT (x &gt; 5) becomes x &lt;= 5. Any
        /// operation not listed is returned unchanged.
        /// </summary>
        private CompareFieldOperation NegateOperation(CompareFieldOperation nOperation)
        {
            switch (nOperation)
            {
                case CompareFieldOperation.EqualToString:
                    return CompareFieldOperation.NotEqualToString;
                case CompareFieldOperation.NotEqualToString:
                    return CompareFieldOperation.EqualToString;
                case CompareFieldOperation.LessThan:
                    return CompareFieldOperation.GreaterThanOrEqual;
                case CompareFieldOperation.GreaterThanOrEqual:
                    return CompareFieldOperation.LessThan;
                case CompareFieldOperation.Equal:
                    return CompareFieldOperation.NotEqual;
                case CompareFieldOperation.NotEqual:
                    return CompareFieldOperation.Equal;
                case CompareFieldOperation.Greater:
                    return CompareFieldOperation.LessThanOrEqual;
                case CompareFieldOperation.LessThanOrEqual:
                    return CompareFieldOperation.Greater;
                case CompareFieldOperation.IsNull:
                    return CompareFieldOperation.IsNotNull;
                case CompareFieldOperation.IsNotNull:
                    return CompareFieldOperation.IsNull;
                case CompareFieldOperation.Contains:
                    return CompareFieldOperation.DoesNotContain;
                case CompareFieldOperation.DoesNotContain:
                    return CompareFieldOperation.Contains;
                case CompareFieldOperation.ContainsText:
                    return CompareFieldOperation.DoesNotContainText;
                case CompareFieldOperation.DoesNotContainText:
                    return CompareFieldOperation.ContainsText;
                default:
                    return nOperation;
            }
        }
        
        /// <summary>
        /// Trims whitespace, then removes at most one leading and one trailing percent sign. For
        /// example " %abc% " gives "abc", "%%abc" gives "%abc", and "%" alone gives an empty
        /// string. Null or empty input is returned as is.
        /// </summary>
        private string TrimSqlLikeWildcards(string sValue)
        {
            if (string.IsNullOrEmpty(sValue)) return sValue;
            sValue = sValue.Trim();
            if (sValue.StartsWith("%", StringComparison.Ordinal)) sValue = sValue.Substring(1);
            if (sValue.EndsWith("%", StringComparison.Ordinal)) sValue = sValue.Substring(0, sValue.Length - 1);
            return sValue;
        }
        /// <summary>
        /// A picked display item is returned by its raw value with no further normalization. Any
        /// other input is converted with the invariant culture and trimmed, with null becoming
        /// empty. A field operand is rebuilt as prefix plus normalized field name. Everything else
        /// goes through NormalizeCompareInput with an empty candidate list.
        /// </summary>
        private string GetCriteriaValueText(string sField, object pValue)
        {
            var pDisplayValue = pValue as QueryValueDisplayItem;
            if (pDisplayValue != null) return pDisplayValue.RawValue;

            var sValue = pValue == null ? "" : Convert.ToString(pValue, CultureInfo.InvariantCulture)?.Trim();
            var sFieldOperand = GetFieldOperandValue(sValue);
            if (!String.IsNullOrWhiteSpace(sFieldOperand)) return FieldOperandPrefix + sFieldOperand;

            return NormalizeCompareInput(sField, sValue, Enumerable.Empty<object>());
        }
        /// <summary>
        /// Returns the normalized field name when the value is a field reference, and null
        /// otherwise. A display item counts only when it is flagged as a field item. For plain
        /// values, the prefix is matched case-insensitively after trimming, and the text after the
        /// prefix is normalized. Null, blank or unprefixed input yields null.
        /// </summary>
        private string GetFieldOperandValue(object pValue)
        {
            string sValue;
            var pDisplayValue = pValue as QueryValueDisplayItem;
            if (pDisplayValue != null)
            {
                if (!pDisplayValue.IsFieldItem) return null;
                sValue = pDisplayValue.RawValue;
            }
            else
            {
                sValue = pValue == null ? null : Convert.ToString(pValue, CultureInfo.InvariantCulture);
            }
            if (String.IsNullOrWhiteSpace(sValue)) return null;

            sValue = sValue.Trim();
            if (!sValue.StartsWith(FieldOperandPrefix, StringComparison.OrdinalIgnoreCase)) return null;
            return NormalizeAdvancedFieldName(sValue.Substring(FieldOperandPrefix.Length));
        }
        /// <summary>
        /// Indents by four spaces and pads the value on the right to AdvancedValueCaptionWidth.
        /// PadRight never truncates, so the caption length is four plus the larger of the width and
        /// the value length. Null is padded as an empty string.
        /// </summary>
        private string PadAdvancedValueCaption(string sValue)
        {
            return new string(' ', 4) + (sValue ?? "").PadRight(AdvancedValueCaptionWidth);
        }
        /// <summary>
        /// The level fields get their fixed enum name list, flagged as categorical text. Every
        /// other field is scanned from the risk results of the current asset type, with its value
        /// type inferred from the data.
        /// </summary>
        private QueryValueCandidateResult GetRiskFieldValueList(string sField, bool bLoadAllValues = false)
        {
            var pCategoricalValues = GetRiskLevelValues(sField);
            if (pCategoricalValues != null)
            {
                return new QueryValueCandidateResult
                {
                    ValueType = QueryValueType.Text,
                    Values = pCategoricalValues,
                    IsCategoricalValues = true
                };
            }

            var pRecords = AssetService.GetInstance().GetRiskResults(m_pContext.AssetType);
            return GetUniqueValuesFromRecords(pRecords, sField, QueryValueType.Unknown, bLoadAllValues);
        }
        /// <summary>
        /// "RiskLevel" maps to the RiskLevel enum names, and both "LOFLevel" and "COFLevel" map to
        /// the COFLevel enum names. Any other field, or a blank one, returns null, which callers
        /// read as "not categorical".
        /// </summary>
        private List<string> GetRiskLevelValues(string sField)
        {
            if (string.IsNullOrWhiteSpace(sField)) return null;
            if (string.Equals(sField, "RiskLevel", StringComparison.OrdinalIgnoreCase)) return Enum.GetNames(typeof(RiskLevel)).ToList();
            if (string.Equals(sField, "LOFLevel", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sField, "COFLevel", StringComparison.OrdinalIgnoreCase)) return Enum.GetNames(typeof(COFLevel)).ToList();
            return null;
        }
        /// <summary>
        /// Turns a stored level value into the text shown in the editor. A value matching an enum
        /// name case-insensitively is returned in its portable-normalized form. An integer is used
        /// as a zero-based position in the name list, so "1" gives the second name. Values out of
        /// range, unmatched values and non-level fields return the original input.
        /// </summary>
        private string GetEditorValueText(string sField, string sValue)
        {
            var pCategoricalValues = GetRiskLevelValues(sField);
            if (pCategoricalValues == null || string.IsNullOrWhiteSpace(sValue)) return sValue;

            var sNormalizedValue = QueryInfo.NormalizePortableValue(sValue);
            if (pCategoricalValues.Any(p => string.Equals(p, sNormalizedValue, StringComparison.OrdinalIgnoreCase))) return sNormalizedValue;
            if (int.TryParse(sNormalizedValue, out var nValue) && nValue >= 0 && nValue < pCategoricalValues.Count) return pCategoricalValues[nValue];
            return sValue;
        }

        /// <summary>
        /// Matches the field name case-insensitively. A null field list or no match yields null.
        /// </summary>
        private ArcGIS.Core.Data.Field FindArcGisField(IEnumerable<ArcGIS.Core.Data.Field> pFields, string sField)
        {
            return pFields?.FirstOrDefault(p => string.Equals(p.Name, sField, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Returns null when there is no layer or the field type cannot be listed. Otherwise the
        /// value type comes from the ArcGIS field type, and the sorted distinct values are
        /// returned.
        /// </summary>
        private async Task<QueryValueCandidateResult> GetArcGisLayerValuesAsync(FeatureLayer pLayer, ArcGIS.Core.Data.Field pField, bool bLoadAllValues = false)
        {
            if (pLayer == null || !CanListArcGisFieldValues(pField)) return null;

            var pResult = new QueryValueCandidateResult
            {
                ValueType = GetQueryValueType(pField.FieldType)
            };
            // Zero limits tell AddArcGisCursorValues not to stop early, which is how loading all
            // values is expressed.
            int nMaxUniqueValues = bLoadAllValues ? 0 : SampleValueLimit;
            int nMaxRows = bLoadAllValues ? 0 : SampleRowLimit;
            // The cursor is opened and read inside QueuedTask.Run, the ArcGIS Pro worker thread
            // required for geodatabase access. The using block disposes the cursor before sorting.
            await QueuedTask.Run(() =>
            {
                using (RowCursor pCursor = pLayer.Search())
                {
                    pResult.IsSampleValues = AddArcGisCursorValues(pCursor, pField.Name, pResult, nMaxUniqueValues, nMaxRows);
                }
            });

            pResult.Values = SortValues(pResult.Values, pResult.ValueType);
            return pResult;
        }
        /// <summary>
        /// Same flow as the layer version, but searches a standalone table. The same
        /// zero-means-unlimited limits and the same sorting apply.
        /// </summary>
        private async Task<QueryValueCandidateResult> GetArcGisTableValuesAsync(StandaloneTable pTable, ArcGIS.Core.Data.Field pField, bool bLoadAllValues = false)
        {
            if (pTable == null || !CanListArcGisFieldValues(pField)) return null;

            var pResult = new QueryValueCandidateResult
            {
                ValueType = GetQueryValueType(pField.FieldType)
            };
            int nMaxUniqueValues = bLoadAllValues ? 0 : SampleValueLimit;
            int nMaxRows = bLoadAllValues ? 0 : SampleRowLimit;
            await QueuedTask.Run(() =>
            {
                using (RowCursor pCursor = pTable.Search())
                {
                    pResult.IsSampleValues = AddArcGisCursorValues(pCursor, pField.Name, pResult, nMaxUniqueValues, nMaxRows);
                }
            });

            pResult.Values = SortValues(pResult.Values, pResult.ValueType);
            return pResult;
        }
        /// <summary>
        /// Reads one field from each cursor row into a case-insensitive set of formatted strings
        /// and stores the set in pResult.Values. Returns true when it stopped at a limit, meaning
        /// the list is a sample, and false when the cursor was exhausted. A null cursor or result
        /// returns false without touching Values. For example, with a row limit of 3, the method
        /// returns true after the third row even if more rows remain.
        /// </summary>
        private bool AddArcGisCursorValues(RowCursor pCursor, string sField, QueryValueCandidateResult pResult, int nMaxUniqueValues, int nMaxRows)
        {
            if (pCursor == null || pResult == null) return false;

            var pValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int nRows = 0;
            while (pCursor.MoveNext())
            {
                nRows++;
                // Each row is disposed as soon as its value is read, so only one row is held at a
                // time.
                using (Row pRow = pCursor.Current)
                {
                    object pValue = null;
                    try
                    {
                        pValue = pRow[sField];
                    }
                    catch
                    {
                        if (nMaxRows > 0 && nRows >= nMaxRows)
                        {
                            pResult.Values = pValues.ToList();
                            return true;
                        }
                        continue;
                    }

                    AddFormattedValue(pValues, pValue, pResult.ValueType);
                    // The distinct-value limit is tested after each addition. A duplicate value
                    // does not grow the set, so it cannot trigger this exit.
                    if (nMaxUniqueValues > 0 && pValues.Count >= nMaxUniqueValues)
                    {
                        pResult.Values = pValues.ToList();
                        return true;
                    }
                }
                if (nMaxRows > 0 && nRows >= nMaxRows)
                {
                    pResult.Values = pValues.ToList();
                    return true;
                }
            }

            pResult.Values = pValues.ToList();
            return false;
        }

        /// <summary>
        /// Returns null when there is no asset registration or the network is water, so inspection
        /// lists exist only for sewer data. "Direction" gets a fixed list. Otherwise manhole or
        /// pipe inspection data is chosen by asset type. Inspection-level fields use the type found
        /// by reflection, while condition, connection and score records infer their type from the
        /// values.
        /// </summary>
        private QueryValueCandidateResult GetInspectionFieldValueList(string sField, bool bLoadAllValues = false)
        {
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null || pAssetRegInfo.IsWater()) return null;

            var pCategoricalValues = GetInspectionCategoricalValues(sField);
            if (pCategoricalValues != null)
            {
                return new QueryValueCandidateResult
                {
                    ValueType = QueryValueType.Text,
                    Values = pCategoricalValues,
                    IsCategoricalValues = true
                };
            }

            var pValueType = GetInspectionFieldValueType(sField);
            // Junction assets are handled as manholes. Every other asset type falls through to the
            // pipe inspection data.
            var bIsManhole = m_pContext.AssetType == (int)SewerAssetType.Junction;
            if (bIsManhole)
            {
                var pManholeInfo = AssetService.GetInstance().GetManholeInspectionInfo();
                if (pManholeInfo?.Inspections == null) return null;
                if (!m_pContext.ConditionTable) return GetUniqueValuesFromRecords(pManholeInfo.Inspections, sField, pValueType, bLoadAllValues);
                // Within the condition table, the detail table type picks connections, manhole
                // score results or conditions. Each is flattened across all inspections, and a
                // null child list counts as empty.
                if (m_pContext.DetailTableType == DetailTableType.Connection)
                    return GetUniqueValuesFromRecords(pManholeInfo.Inspections.SelectMany(p => p.Connections ?? new List<ManholeConnection>()),
                        sField, QueryValueType.Unknown, bLoadAllValues);
                if (m_pContext.DetailTableType == DetailTableType.ManholeScore)
                    return GetUniqueValuesFromRecords(AssetModule.GetActiveManholeScoreResults(), sField, QueryValueType.Unknown, bLoadAllValues);
                return GetUniqueValuesFromRecords(pManholeInfo.Inspections.SelectMany(p => p.Conditions ?? new List<ManholeCondition>()),
                    sField, QueryValueType.Unknown, bLoadAllValues);
            }

            var pPipeInfo = AssetService.GetInstance().GetPipeInspectionInfo();
            if (pPipeInfo?.Inspections == null) return null;
            if (!m_pContext.ConditionTable) return GetUniqueValuesFromRecords(pPipeInfo.Inspections, sField, pValueType, bLoadAllValues);
            if (m_pContext.DetailTableType == DetailTableType.PipeScore)
                return GetUniqueValuesFromRecords(AssetModule.GetActivePipeScoreResults(), sField, QueryValueType.Unknown, bLoadAllValues);

            // Condition lengths are populated on each pipe inspection before its conditions are
            // flattened and scanned. Null inspections are skipped.
            foreach (var pInspection in pPipeInfo.Inspections) pInspection?.PopulateConditionLengths();
            return GetUniqueValuesFromRecords(pPipeInfo.Inspections.SelectMany(p => p.Conditions ?? new List<CyneTra.Core.Survey.Condition>()),
                sField, QueryValueType.Unknown, bLoadAllValues);
        }
        /// <summary>
        /// "Direction" has the fixed codes D and U. Any other field returns null.
        /// </summary>
        private List<string> GetInspectionCategoricalValues(string sField)
        {
            if (string.IsNullOrWhiteSpace(sField)) return null;
            if (string.Equals(sField, "Direction", StringComparison.OrdinalIgnoreCase)) return new List<string> { "D", "U" };
            return null;
        }
        /// <summary>
        /// Only the inspection data source gets a typed field. "Date" and "Time" are fixed. Other
        /// fields are looked up by reflection, and a non-inspection source or blank field gives
        /// Unknown.
        /// </summary>
        private QueryValueType GetInspectionFieldValueType(string sField)
        {
            if (m_pContext?.DataSourceType != DataSourceType.Inspection || string.IsNullOrWhiteSpace(sField)) return QueryValueType.Unknown;
            if (string.Equals(sField, "Date", StringComparison.OrdinalIgnoreCase)) return QueryValueType.Date;
            if (string.Equals(sField, "Time", StringComparison.OrdinalIgnoreCase)) return QueryValueType.Time;

            return GetInspectionRecordFieldValueType(sField);
        }
        /// <summary>
        /// Chooses the same record class that GetInspectionFieldValueList scans for this context,
        /// so the reflected type matches the records listed. The property is found by
        /// case-insensitive public instance lookup. A missing property gives Unknown.
        /// </summary>
        private QueryValueType GetInspectionRecordFieldValueType(string sField)
        {
            Type pRecordType;
            if (m_pContext.AssetType == (int)SewerAssetType.Junction)
            {
                if (!m_pContext.ConditionTable) pRecordType = typeof(ManholeInspection);
                else if (m_pContext.DetailTableType == DetailTableType.Connection) pRecordType = typeof(ManholeConnection);
                else if (m_pContext.DetailTableType == DetailTableType.ManholeScore) pRecordType = typeof(ManholeScoreResult);
                else pRecordType = typeof(ManholeCondition);
            }
            else
            {
                if (!m_pContext.ConditionTable) pRecordType = typeof(CyneTra.Core.Survey.Inspection);
                else if (m_pContext.DetailTableType == DetailTableType.PipeScore) pRecordType = typeof(PipeScoreResult);
                else pRecordType = typeof(CyneTra.Core.Survey.Condition);
            }
            var pProperty = pRecordType.GetProperty(sField,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            return pProperty == null ? QueryValueType.Unknown : GetQueryValueType(pProperty.PropertyType);
        }

        /// <summary>
        /// Maps the context asset type and field type to a model element type through the
        /// registration info. Water InitialStatus fields get fixed status names. Other fields are
        /// read from the matching collection of the water model or the SWMM model. A missing
        /// registration, missing model or unmatched element type yields null.
        /// </summary>
        private QueryValueCandidateResult GetDigitalTwinFieldValueList(string sField, bool bLoadAllValues = false)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            var bIsWater = pRegInfo.IsWater();
            var nAssetType = pRegInfo.GetFieldAssetType(m_pContext.AssetType, m_pContext.FieldType);
            var pCategoricalValues = GetDigitalTwinInitialStatusValues(bIsWater, nAssetType, sField);
            if (pCategoricalValues != null)
            {
                return new QueryValueCandidateResult
                {
                    ValueType = QueryValueType.Text,
                    Values = pCategoricalValues,
                    IsCategoricalValues = true
                };
            }
            // The water flag and element type are passed on so summary fields can be computed for
            // the right network.
            if (bIsWater)
            {
                var modelInfo = ModelService.GetInstance().ModelInfo;
                if (modelInfo == null) return null;

                switch ((WaterAssetType)nAssetType)
                {
                    case WaterAssetType.Junction:
                        return GetUniqueDigitalTwinRecordValues(modelInfo.Junctions, sField, true, (int)WaterAssetType.Junction, bLoadAllValues);
                    case WaterAssetType.Tank:
                        return GetUniqueDigitalTwinRecordValues(modelInfo.Tanks, sField, true, (int)WaterAssetType.Tank, bLoadAllValues);
                    case WaterAssetType.Reservoir:
                        return GetUniqueDigitalTwinRecordValues(modelInfo.Reservoirs, sField, true, (int)WaterAssetType.Reservoir, bLoadAllValues);
                    case WaterAssetType.Pipe:
                        return GetUniqueDigitalTwinRecordValues(modelInfo.Pipes, sField, true, (int)WaterAssetType.Pipe, bLoadAllValues);
                    case WaterAssetType.Pump:
                        return GetUniqueDigitalTwinRecordValues(modelInfo.Pumps, sField, true, (int)WaterAssetType.Pump, bLoadAllValues);
                    case WaterAssetType.Valve:
                        return GetUniqueDigitalTwinRecordValues(modelInfo.Valves, sField, true, (int)WaterAssetType.Valve, bLoadAllValues);
                }

                return null;
            }

            var swmmModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (swmmModelInfo == null) return null;

            switch ((SewerAssetType)nAssetType)
            {
                case SewerAssetType.Junction:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Junctions, sField, false, (int)SewerAssetType.Junction, bLoadAllValues);
                case SewerAssetType.Outfall:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Outfalls, sField, false, (int)SewerAssetType.Outfall, bLoadAllValues);
                case SewerAssetType.Divider:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Dividers, sField, false, (int)SewerAssetType.Divider, bLoadAllValues);
                case SewerAssetType.Storage:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Storages, sField, false, (int)SewerAssetType.Storage, bLoadAllValues);
                case SewerAssetType.Conduit:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Conduits, sField, false, (int)SewerAssetType.Conduit, bLoadAllValues);
                case SewerAssetType.Pump:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Pumps, sField, false, (int)SewerAssetType.Pump, bLoadAllValues);
                case SewerAssetType.Orifice:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Orifices, sField, false, (int)SewerAssetType.Orifice, bLoadAllValues);
                case SewerAssetType.Weir:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Weirs, sField, false, (int)SewerAssetType.Weir, bLoadAllValues);
                case SewerAssetType.Outlet:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Outlets, sField, false, (int)SewerAssetType.Outlet, bLoadAllValues);
                case SewerAssetType.Subcatchment:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Subcatchments, sField, false, (int)SewerAssetType.Subcatchment, bLoadAllValues);
                case SewerAssetType.Raingage:
                    return GetUniqueDigitalTwinRecordValues(swmmModelInfo.Raingages, sField, false, (int)SewerAssetType.Raingage, bLoadAllValues);
            }

            return null;
        }
        /// <summary>
        /// Only water "InitialStatus" fields are categorical. Pipes and pumps use LinkStatus names,
        /// valves use ValveStatus names, and every other case returns null.
        /// </summary>
        private List<string> GetDigitalTwinInitialStatusValues(bool bIsWater, int nAssetType, string sField)
        {
            if (!bIsWater || !string.Equals(sField, "InitialStatus", StringComparison.OrdinalIgnoreCase)) return null;

            if (nAssetType == (int)WaterAssetType.Pipe || nAssetType == (int)WaterAssetType.Pump) return Enum.GetNames(typeof(LinkStatus)).ToList();
            if (nAssetType == (int)WaterAssetType.Valve) return Enum.GetNames(typeof(ValveStatus)).ToList();

            return null;
        }

        /// <summary>
        /// Scans the element entries of the info table for the current asset type. The asset id
        /// field reads each entry key as text. Other fields read the named value only from entries
        /// that contain it. Skipped entries still count as rows, but the limit check runs only
        /// after a value is added.
        /// </summary>
        private QueryValueCandidateResult GetInfoTableFieldValueList(string sField, bool bLoadAllValues = false)
        {
            var pInfoTable = ModelService.GetInstance().GetInfoTable(m_pContext.AssetType);
            if (pInfoTable?.ElmInfos == null) return null;

            var pValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var bIsAssetIdField = InfoTable.IsAssetIdQueryField(sField);
            var pValueType = bIsAssetIdField ? QueryValueType.Text : QueryValueType.Unknown;
            int nRows = 0;
            foreach (var pPair in pInfoTable.ElmInfos)
            {
                nRows++;
                if (!bIsAssetIdField && (pPair.Value?.ElmInfo == null || !pPair.Value.ElmInfo.ContainsKey(sField))) continue;

                object pValue = bIsAssetIdField ? pPair.Key : pPair.Value.ElmInfo[sField];
                // The value type is inferred from the runtime type of a read value. It is retried
                // on later rows for as long as it stays Unknown.
                if (pValueType == QueryValueType.Unknown) pValueType = GetQueryValueType(pValue?.GetType());
                AddFormattedValue(pValues, pValue, pValueType);
                if (!bLoadAllValues && (pValues.Count >= SampleValueLimit || nRows >= SampleRowLimit))
                {
                    return new QueryValueCandidateResult
                    {
                        ValueType = pValueType,
                        Values = SortValues(pValues.ToList(), pValueType),
                        IsSampleValues = true
                    };
                }
            }

            return new QueryValueCandidateResult
            {
                ValueType = pValueType,
                Values = SortValues(pValues.ToList(), pValueType)
            };
        }
        /// <summary>
        /// Output fields and summary fields take the number-with-unit paths. Any other field is
        /// read as a plain record property. An empty plain result becomes null, so callers treat
        /// "no values" the same as "no list".
        /// </summary>
        private QueryValueCandidateResult GetUniqueDigitalTwinRecordValues<T>(IEnumerable<T> pRecords, string sField,
            bool bIsWater, int nAssetType, bool bLoadAllValues = false)
        {
            if (DigitalTwinQueryFieldHelper.IsOutputField(sField)) return GetUniqueDigitalTwinOutputValues(pRecords, sField, bLoadAllValues);
            if (IsDigitalTwinSummaryField(sField)) return GetUniqueDigitalTwinSummaryValues(pRecords, sField, bIsWater, nAssetType, bLoadAllValues);

            var pResult = GetUniqueValuesFromRecords(pRecords, sField, QueryValueType.Unknown, bLoadAllValues);
            if (pResult != null && pResult.Values.Count > 0) return pResult;

            return null;
        }
        /// <summary>
        /// Collects distinct output values from each record, labelling each with that record's
        /// unit. The result is marked as a sample when either limit is reached before the records
        /// run out. Null records input is treated as empty.
        /// </summary>
        private QueryValueCandidateResult GetUniqueDigitalTwinOutputValues<T>(IEnumerable<T> pRecords, string sField, bool bLoadAllValues = false)
        {
            var pValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var pItems = new List<QueryValueDisplayItem>();
            int nRows = 0;
            foreach (var pRecord in pRecords ?? Enumerable.Empty<T>())
            {
                nRows++;
                var pValue = TryGetDigitalTwinOutputValue(pRecord, sField);
                if (pValue != null) AddDigitalTwinDisplayValue(pValues, pItems, pValue, DigitalTwinQueryFieldHelper.GetUnit(pRecord, sField));
                if (!bLoadAllValues && (pValues.Count >= SampleValueLimit || nRows >= SampleRowLimit)) return BuildDigitalTwinNumberCandidateResult(pItems, true);
            }
            return BuildDigitalTwinNumberCandidateResult(pItems, false);
        }
        /// <summary>
        /// Same as the output path, but each value comes from TryGetDigitalTwinSummaryValue, which
        /// is given the water flag and element type.
        /// </summary>
        private QueryValueCandidateResult GetUniqueDigitalTwinSummaryValues<T>(IEnumerable<T> pRecords, string sField,
            bool bIsWater, int nAssetType, bool bLoadAllValues = false)
        {
            var pValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var pItems = new List<QueryValueDisplayItem>();
            int nRows = 0;
            foreach (var pRecord in pRecords ?? Enumerable.Empty<T>())
            {
                nRows++;
                var pValue = TryGetDigitalTwinSummaryValue(pRecord, sField, bIsWater, nAssetType);
                if (pValue != null) AddDigitalTwinDisplayValue(pValues, pItems, pValue, DigitalTwinQueryFieldHelper.GetUnit(pRecord, sField));
                if (!bLoadAllValues && (pValues.Count >= SampleValueLimit || nRows >= SampleRowLimit)) return BuildDigitalTwinNumberCandidateResult(pItems, true);
            }
            return BuildDigitalTwinNumberCandidateResult(pItems, false);
        }
        /// <summary>
        /// Sorts numerically with unparsable text treated as 0, then by raw text. For example,
        /// "10", "2" and "abc" sort as "abc", "2", "10". Values and DisplayItems are kept in the
        /// same order, so their indexes line up.
        /// </summary>
        private QueryValueCandidateResult BuildDigitalTwinNumberCandidateResult(List<QueryValueDisplayItem> pItems, bool bIsSampleValues)
        {
            pItems = pItems.OrderBy(p => StringHandling.Str2Dbl(p.RawValue, 0)).ThenBy(p => p.RawValue).ToList();
            return new QueryValueCandidateResult
            {
                ValueType = QueryValueType.Number,
                Values = pItems.Select(p => p.RawValue).ToList(),
                DisplayItems = pItems,
                IsSampleValues = bIsSampleValues
            };
        }
        /// <summary>
        /// Skips null and DBNull, and skips blank or already-seen formatted values, so the unit of
        /// the first record giving a number is the one shown. If the value formats as "2.5" with
        /// unit "m", the item is raw "2.5" shown as "2.5 m". Without a unit, the display text
        /// equals the raw text.
        /// </summary>
        private void AddDigitalTwinDisplayValue(HashSet<string> pValues, List<QueryValueDisplayItem> pItems, object pValue, string sUnit)
        {
            if (pValue == null || pValue == DBNull.Value) return;
            var sValue = FormatRawNumber(pValue);
            if (string.IsNullOrWhiteSpace(sValue) || !pValues.Add(sValue)) return;

            var sDisplay = string.IsNullOrWhiteSpace(sUnit) ? sValue : sValue + " " + sUnit;
            pItems.Add(new QueryValueDisplayItem { RawValue = sValue, DisplayText = sDisplay });
        }
    }
}
