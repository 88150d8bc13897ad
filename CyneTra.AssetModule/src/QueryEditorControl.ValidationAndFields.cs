/*
 * Validates the query built in the editor, supplies the field names and candidate values that its
 * condition rows and advanced filter offer, and parses an ArcGIS where clause back into a
 * condition tree. ValidateQueryMessageAsync first runs the rendered SQL against the map layer or
 * table for ArcGIS-backed sources, then falls back to ValidateObjectBackedQueryAsync, which checks
 * each condition against the names from GetFieldsAsync. Field and value lists are chosen by
 * m_pContext.DataSourceType, and the value type found for each field is cached in m_pValueTypes.
 * Advanced filter columns are built lazily once per reset and keyed by data source and field. The
 * SQL parser methods share one token list and cursor, which ParseArcGisWhereClause resets before
 * each parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering;


namespace CyneTra.AssetModule
{
    public partial class QueryEditorControl
    {
        /// <summary>
        /// Returns a user-facing message; any message starting with "Query is valid" counts as
        /// success for IsValidValidationMessage. When bIncludeCount is true and validation
        /// succeeds, the message is replaced by one that carries the number of matching map assets.
        /// </summary>
        public async Task<string> ValidateQueryMessageAsync(bool bIncludeCount)
        {
            string sMessage = "";
            // The caption is saved so the finally block can restore it whatever path the method
            // takes, including an exception.
            string sOriginalText = btnValidate.Text;
            btnValidate.Enabled = false;
            btnValidate.Text = bIncludeCount ? "Counting..." : "Validating...";
            try
            {
                QueryInfo pQueryInfo = BuildQueryInfo();
                bool bFieldOperandQuery = HasFieldOperandCondition(pQueryInfo);
                // Layer, ExternalLayer and ExternalTable sources are checked with the ArcGIS where
                // clause form, because that is the text the geodatabase search below receives;
                // other sources use the statement from GetQueryStatement.
                string sQuery = UsesArcGisSqlValidation()
                    ? pQueryInfo.ArcGISWhereClauseRenderer()
                    : pQueryInfo.GetQueryStatement(true);
                if (string.IsNullOrEmpty(sQuery))
                {
                    sMessage = "Invalid query: the query is empty.";
                }

                // An empty message here means no error has been found yet; each later stage runs
                // only while that stays true, so the first failure wins.
                if (string.IsNullOrEmpty(sMessage) && UsesArcGisSqlValidation())
                {
                    object pValidationSource = GetArcGisValidationSource();
                    if (pValidationSource == null)
                    {
                        sMessage = "Invalid query: could not find the selected query layer or table.";
                    }
                    else
                    {
                        // sMessage is assigned inside the lambda; awaiting QueuedTask.Run makes
                        // sure the assignment has happened before the checks below read it.
                        sQuery = sQuery.Trim();
                        // Geodatabase calls such as GetFeatureClass, GetTable and Search run
                        // inside QueuedTask.Run, the ArcGIS Pro worker thread these data APIs
                        // expect.
                        await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                        {
                            Table pTable = GetArcGisValidationTable(pValidationSource);
                            if (pTable == null)
                            {
                                sMessage = "Invalid query: could not open the selected query layer or table.";
                            }
                            else
                            {
                                // A joined table is unwound to its origin table, so the where
                                // clause is tested against the base table's fields.
                                while (pTable.IsJoinedTable())
                                {
                                    pTable = pTable.GetJoin().GetOriginTable();
                                }

                                // An empty SubFields string is passed with the where clause; only
                                // whether a first row exists is read from the cursor below.
                                QueryFilter pQueryFilter = new QueryFilter()
                                {
                                    WhereClause = sQuery,
                                    SubFields = ""
                                };
                                try
                                {
                                    RowCursor pRowCursor = pTable.Search(pQueryFilter, true);
                                    // A successful search with no first row still counts as valid,
                                    // and the message keeps the "Query is valid" prefix so
                                    // counting can continue.
                                    sMessage = pRowCursor.MoveNext()
                                        ? "Query is valid."
                                        : "Query is valid but the result is empty.";
                                }
                                catch (Exception pEx)
                                {
                                    // When a condition compares one field to another, a failed
                                    // search leaves the message empty instead of reporting the
                                    // error, so the field-name check in
                                    // ValidateObjectBackedQueryAsync decides the result.
                                    sMessage = bFieldOperandQuery ? "" : "Invalid query: " + pEx.Message;
                                }
                            }
                        });
                    }
                }
                // Reached for non-ArcGIS sources and for field-operand queries whose search
                // failed; an ArcGIS query that already searched successfully skips this check.
                if (string.IsNullOrEmpty(sMessage))
                {
                    string sObjectMessage = await ValidateObjectBackedQueryAsync(pQueryInfo);
                    sMessage = sObjectMessage;
                }

                if (bIncludeCount && IsValidValidationMessage(sMessage))
                {
                    // The count is built from asset IDs, so an external layer or table without an
                    // ID field cannot be counted and is reported invalid.
                    if (IsExternalArcGisDataSource(pQueryInfo.DataSourceType) && string.IsNullOrWhiteSpace(pQueryInfo.IDField))
                    {
                        sMessage = "Invalid query: Asset ID field is empty.";
                    }
                    else
                    {
                        // The saved query's asset IDs are matched against the map; a null count
                        // means the map count could not be obtained, which is still reported as a
                        // valid query.
                        HashSet<string> pAssetIDSet = await AssetModule.GetSavedQueryIDSet(pQueryInfo);
                        int? nMapCount = await AssetModule.GetMapMatchingAssetCount(pAssetIDSet, pQueryInfo.AssetType);
                        sMessage = nMapCount.HasValue
                            ? $"Query is valid. Matching assets: {nMapCount.Value}"
                            : "Query is valid, but the map asset count is unavailable.";
                    }
                }

            }
            catch (Exception pEx)
            {
                // Any exception from building, rendering or counting becomes an "Invalid query"
                // message instead of escaping to the caller.
                sMessage = "Invalid query: " + pEx.Message;
            }
            finally
            {
                btnValidate.Text = sOriginalText;
                btnValidate.Enabled = true;
            }
            return sMessage;
        }

        /// <summary>
        /// Null-safe: a null query or null condition list yields false, not an exception.
        /// </summary>
        private bool HasFieldOperandCondition(QueryInfo pQueryInfo)
        {
            return pQueryInfo?.GetConditionExpressions()?.Any(QueryInfo.IsFieldOperand) == true;
        }

        /// <summary>
        /// The prefix check accepts every success text this file produces, including the
        /// empty-result and count variants, and ignores case.
        /// </summary>
        private bool IsValidValidationMessage(string sMessage)
        {
            return !string.IsNullOrEmpty(sMessage) &&
                sMessage.StartsWith("Query is valid", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Resolves the map object that holds the data: the registered asset layer for Layer
        /// sources, or the first feature layer or standalone table whose name matches LayerName in
        /// the active map. It returns null for other source types, a blank name, no active map or
        /// no match.
        /// </summary>
        private object GetArcGisValidationSource()
        {
            if (m_pContext.DataSourceType == DataSourceType.Layer)
            {
                return AssetModule.GetAssetLayer(m_pContext.AssetType);
            }
            else if (m_pContext.DataSourceType == DataSourceType.ExternalLayer)
            {
                // FindLayers is called with recursion on, so layers inside group layers are also
                // searched; only feature layers are kept.
                return string.IsNullOrEmpty(m_pContext.LayerName)
                    ? null
                    : MapView.Active?.Map?.FindLayers(m_pContext.LayerName, true)
                        .OfType<FeatureLayer>()
                        .FirstOrDefault();
            }
            else if (m_pContext.DataSourceType == DataSourceType.ExternalTable)
            {
                return string.IsNullOrEmpty(m_pContext.LayerName)
                    ? null
                    : MapView.Active?.Map?.FindStandaloneTables(m_pContext.LayerName).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Returns the feature class behind a feature layer or the table behind a standalone table,
        /// and null for anything else. It is called from inside QueuedTask.Run above.
        /// </summary>
        private Table GetArcGisValidationTable(object pValidationSource)
        {
            if (pValidationSource is FeatureLayer pFeatureLayer)
            {
                return pFeatureLayer.GetFeatureClass();
            }
            else if (pValidationSource is StandaloneTable pStandaloneTable)
            {
                return pStandaloneTable.GetTable();
            }
            return null;
        }

        private bool UsesArcGisSqlValidation()
        {
            return m_pContext.DataSourceType == DataSourceType.Layer ||
                m_pContext.DataSourceType == DataSourceType.ExternalLayer ||
                m_pContext.DataSourceType == DataSourceType.ExternalTable;
        }

        /// <summary>
        /// Checks each flattened condition in order and returns the first problem found, or "Query
        /// is valid." when all pass. Example: with fields {Diameter, Material}, a condition on
        /// "diameter" passes because the set ignores case, while one comparing Diameter to field
        /// "Length" fails on the compare field.
        /// </summary>
        private async Task<string> ValidateObjectBackedQueryAsync(QueryInfo pQueryInfo)
        {
            string[] pFields = await GetFieldsAsync();
            // An empty field list is treated as a failure, since no condition could then name a
            // valid field.
            if (pFields == null || pFields.Length < 1) return "Invalid query: No query fields are available for the selected datasource.";

            // Blank names are dropped and lookups ignore case, so a condition field typed in
            // different casing still matches.
            HashSet<string> pFieldSet = new HashSet<string>(pFields.Where(p => !string.IsNullOrWhiteSpace(p)), StringComparer.OrdinalIgnoreCase);
            List<QueryExpressionInfo> pConditions = pQueryInfo.GetConditionExpressions();
            if (pConditions == null || pConditions.Count < 1) return "Invalid query: the query is empty.";

            foreach (QueryExpressionInfo pCondition in pConditions)
            {
                // The placeholder field used by the advanced editor means no field was chosen, so
                // it is rejected before the lookup.
                if (IsAdvancedEmptyField(pCondition.Field))
                {
                    return "Invalid query: Field is required.";
                }

                if (!pFieldSet.Contains(pCondition.Field))
                {
                    return "Invalid query: Field '" + pCondition.Field + "' is not available for the selected datasource.";
                }

                // For a condition that compares two fields, the operator must allow a
                // field-to-field comparison and the second field must also exist.
                if (QueryInfo.IsFieldOperand(pCondition))
                {
                    if (!CanUseFieldOperand(pCondition.Operation))
                    {
                        return "Invalid query: Operator '" + pCondition.Operation.ToString() + "' cannot compare a field to another field.";
                    }

                     if (!pFieldSet.Contains(pCondition.CompareField))
                    {
                        return "Invalid query: Field '" + pCondition.CompareField + "' is not available for the selected datasource.";
                    }
                }
            }

            return "Query is valid.";
        }

        /// <summary>
        /// Clears the loaded flag and the per-field caches so the next
        /// EnsureAdvancedFilterColumnsAsync rebuilds the advanced columns for the current data
        /// source. No asynchronous work is done here.
        /// </summary>
        private async Task ResetFieldComboAsync()
        {
            m_bAdvancedColumnsLoaded = false;
            m_pCategoricalValueFields.Clear();
            m_pAdvancedFieldOperandSelections.Clear();
            filterAdvancedQuery?.FilterColumns.Clear();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Returns the names a condition may use for the current data source, or null when none
        /// apply. Water or sewer asset type codes decide which asset is treated as the pipe or
        /// junction type.
        /// </summary>
        private async Task<string[]> GetFieldsAsync()
        {
            AssetRegInfo regInfo = Application.AssetService.GetInstance().AssetRegInfo;
            bool bIsPipeAsset = (regInfo.IsWater()) ? m_pContext.AssetType == (int)WaterAssetType.Pipe : m_pContext.AssetType == (int)SewerAssetType.Conduit;
            bool bIsJunctionAsset = (regInfo.IsWater()) ? m_pContext.AssetType == (int)WaterAssetType.Junction : m_pContext.AssetType == (int)SewerAssetType.Junction;
            switch (m_pContext.DataSourceType)
            {
                case DataSourceType.Layer:
                case DataSourceType.ExternalLayer:
                    return await GetAssetFields();
                case DataSourceType.ExternalTable:
                    return await GetTableFields();
                case DataSourceType.Risk:
                    // Risk sources always offer this fixed list of result fields.
                    return new string[] { "LOF", "TotalLOF", "COF", "RiskScore", "NormalizedRisk", "RiskLevel", "LOFLevel", "COFLevel" };
                case DataSourceType.Inspection:
                    // Inspection fields exist only for non-water registries and only for junction
                    // or pipe assets; every other case falls through to the break and returns
                    // null.
                    if (!regInfo.IsWater())
                    {
                        List<string> pFieldList = null;
                        if (bIsJunctionAsset)
                        {
                            // For junctions, the condition table is chosen by DetailTableType,
                            // with ManholeCondition as the default; otherwise the inspection
                            // header fields are used.
                            if (m_pContext.ConditionTable)
                            {
                                switch (m_pContext.DetailTableType)
                                {
                                    case DetailTableType.ManholeConnection: pFieldList = ExtensionMethod.GetFieldNames<ManholeConnection>(); break;
                                    case DetailTableType.ManholeScore: pFieldList = ExtensionMethod.GetFieldNames<ManholeScoreResult>(); break;
                                    default: pFieldList = ExtensionMethod.GetFieldNames<ManholeCondition>(); break;
                                }
                            }
                            else
                            {
                                pFieldList = ExtensionMethod.GetFieldNames<ManholeInspection>();
                            }
                            // The Master detail table hides the MACP_Code field from the list.
                            if (m_pContext.ConditionTable && m_pContext.DetailTableType == DetailTableType.Master)
                            {
                                pFieldList = pFieldList?.Where(p => p != "MACP_Code").ToList();
                            }
                            return pFieldList?.ToArray();
                        }
                        else if (bIsPipeAsset)
                        {
                            if (m_pContext.ConditionTable)
                            {
                                // For pipes, the Score detail table uses PipeScoreResult fields
                                // and any other detail table uses Condition fields.
                                pFieldList = (m_pContext.DetailTableType == DetailTableType.Score) ? ExtensionMethod.GetFieldNames<PipeScoreResult>() : ExtensionMethod.GetFieldNames<Condition>();
                            }
                            else
                            {
                                pFieldList = ExtensionMethod.GetFieldNames<Inspection>();
                            }
                            // As for junctions, the Master detail table hides PACP_Code.
                            if (m_pContext.ConditionTable && m_pContext.DetailTableType == DetailTableType.Master)
                            {
                                pFieldList = pFieldList?.Where(p => p != "PACP_Code").ToList();
                            }
                            return pFieldList?.ToArray();
                        }
                    }
                    break;
                case DataSourceType.DigitalTwin:
                    // The digital twin field list depends on the registry type and on the field
                    // asset type mapped from the asset type and field type.
                    return AssetModule.GetDigitalTwinFieldArray(regInfo.IsWater(), regInfo.GetFieldAssetType(m_pContext.AssetType, m_pContext.FieldType), true, false);
                case DataSourceType.RULReady:
                    return RULResult.GetRULFields();
                case DataSourceType.AssetInfoTable:
                    InfoTable pInfoTable = Application.ModelService.GetInstance().GetInfoTable(m_pContext.AssetType);
                    // Null when the model service has no info table for this asset type.
                    return pInfoTable?.GetTableFields();
            }
            return null;
        }

        /// <summary>
        /// Records a query value type per ArcGIS field name, replacing any earlier entry with the
        /// same name; null fields and blank names are skipped.
        /// </summary>
        private void CacheArcGisFieldValueTypes(IEnumerable<ArcGIS.Core.Data.Field> pFields)
        {
            if (pFields == null) return;
            foreach (ArcGIS.Core.Data.Field pField in pFields)
            {
                if (pField == null || string.IsNullOrWhiteSpace(pField.Name)) continue;
                m_pValueTypes[pField.Name] = GetQueryValueType(pField.FieldType);
            }
        }

        /// <summary>
        /// Runs when a condition row's field changes: clears both value editors, unchecks every
        /// multi-select item, then reloads the value choices for the new field. It does nothing
        /// while m_bLoading is set, so loading a saved query keeps its stored values.
        /// </summary>
        private async Task FieldChangedAsync(System.Windows.Forms.ComboBox pField, ComboBoxEdit pSingleValue, CheckedComboBoxEdit pMultiValue)
        {
            if (m_bLoading) return;
            pSingleValue.Text = "";
            pMultiValue.EditValue = null;
            pMultiValue.Text = "";
            for (int i = 0; i < pMultiValue.Properties.Items.Count; i++)
            {
                pMultiValue.Properties.Items[i].CheckState = CheckState.Unchecked;
            }
            await PopulateCompareValueItemsAsync(pField.Text, pSingleValue, pMultiValue);
            UpdateVisibility();
        }

        /// <summary>
        /// Rebuilds both value lists for one field. The single-value list always starts with an
        /// empty item so no value can be chosen. The cached value type is removed first, so a field
        /// with no candidate result keeps no stale type.
        /// </summary>
        private async Task PopulateCompareValueItemsAsync(string sField, ComboBoxEdit pSingleValue, CheckedComboBoxEdit pMultiValue)
        {
            pSingleValue.Properties.Items.Clear();
            pSingleValue.Properties.Items.Add("");
            pMultiValue.Properties.Items.Clear();
            m_pValueTypes.Remove(sField);
            if (string.IsNullOrEmpty(sField)) return;

            QueryValueCandidateResult pResult = await GetFieldValueListAsync(sField);
            if (pResult == null) return;
            // Candidate results are passed on before the editors are filled; what
            // TrackCategoricalValueField does with them is defined elsewhere.
            TrackCategoricalValueField(sField, pResult);

            m_pValueTypes[sField] = pResult.ValueType;
            // When only a sample of values was read, the single-value list shows a notice item,
            // and both lists get a load-all item so the user can request the full set.
            if (pResult.IsSampleValues)
            {
                pSingleValue.Properties.Items.Add(new QueryValueDisplayItem()
                {
                    DisplayText = FloatingPointSampleNotice,
                    IsSampleNotice = true
                });
                pSingleValue.Properties.Items.Add(CreateLoadAllValuesItem());
                pMultiValue.Properties.Items.Add(CreateLoadAllValuesItem());
            }
            // Prepared display items take priority; when present, raw values are not added at all.
            if (pResult.DisplayItems != null && pResult.DisplayItems.Count > 0)
            {
                foreach (QueryValueDisplayItem pItem in pResult.DisplayItems)
                {
                    pSingleValue.Properties.Items.Add(pItem);
                    pMultiValue.Properties.Items.Add(pItem);
                }
                return;
            }
            if (pResult.Values == null || pResult.Values.Count < 1) return;
            // Raw values are wrapped with the same text for display and value.
            foreach (string sItem in pResult.Values)
            {
                QueryValueDisplayItem pItem = new QueryValueDisplayItem()
                {
                    RawValue = sItem,
                    DisplayText = sItem
                };
                pSingleValue.Properties.Items.Add(pItem);
                pMultiValue.Properties.Items.Add(pItem);
            }
        }

        /// <summary>
        /// Returns a new instance on each call, so the single and multi editors each hold their own
        /// load-all item.
        /// </summary>
        private QueryValueDisplayItem CreateLoadAllValuesItem()
        {
            return new QueryValueDisplayItem()
            {
                DisplayText = LoadAllValuesText,
                IsLoadAllValues = true
            };
        }

        /// <summary>
        /// Looks up the named field on the resolved layer or table and reads its values; returns
        /// null when no source is found. bLoadAllValues is passed through to the layer or table
        /// reader.
        /// </summary>
        private async Task<QueryValueCandidateResult> GetArcGisFieldValueListAsync(string sField, bool bLoadAllValues = false)
        {
            object pSource = GetArcGisValidationSource();
            if (pSource is FeatureLayer pLayer)
                return await GetArcGisLayerValuesAsync(pLayer, FindArcGisField(await LayerWrapper.GetFields(pLayer), sField), bLoadAllValues);
            if (pSource is StandaloneTable pTable)
                return await GetArcGisTableValuesAsync(pTable, FindArcGisField(await LayerWrapper.GetFields(pTable), sField), bLoadAllValues);
            return null;
        }

        /// <summary>
        /// Picks the value reader by data source type and returns null for a blank field name or an
        /// unhandled type. RULReady values are always read as text unique values from the RUL
        /// results.
        /// </summary>
        private async Task<QueryValueCandidateResult> GetFieldValueListAsync(string sField, bool bLoadAllValues = false)
        {
            if (string.IsNullOrWhiteSpace(sField)) return null;
            switch (m_pContext.DataSourceType)
            {
                case DataSourceType.Layer:
                case DataSourceType.ExternalLayer:
                case DataSourceType.ExternalTable:
                    return await GetArcGisFieldValueListAsync(sField, bLoadAllValues);
                case DataSourceType.Risk:
                    return GetRiskFieldValueList(sField, bLoadAllValues);
                case DataSourceType.Inspection:
                    return GetInspectionFieldValueList(sField, bLoadAllValues);
                case DataSourceType.DigitalTwin:
                    return GetDigitalTwinFieldValueList(sField, bLoadAllValues);
                case DataSourceType.RULReady:
                    return GetUniqueValuesFromRecords(Application.AssetService.GetInstance().GetRULResults(), sField, QueryValueType.Text, bLoadAllValues);
                case DataSourceType.AssetInfoTable:
                    return GetInfoTableFieldValueList(sField, bLoadAllValues);
            }
            return null;
        }

        /// <summary>
        /// Builds the advanced filter columns once per reset and returns whether any columns exist.
        /// Later calls, or a missing filter control, return the current column state; a null
        /// control gives false.
        /// </summary>
        private async Task<bool> EnsureAdvancedFilterColumnsAsync()
        {
            if (m_bAdvancedColumnsLoaded || filterAdvancedQuery == null) return filterAdvancedQuery?.FilterColumns.Count > 0;
            // The flag is set before any await, so a second call made while columns are still
            // loading returns early rather than adding duplicates.
            m_bAdvancedColumnsLoaded = true;
            filterAdvancedQuery.FilterColumns.Clear();
            m_pAdvancedColumnDataSources.Clear();

            string[] pFields = await GetFieldsAsync();
            // If no non-blank field exists the result is false, and because the flag stays set,
            // later calls keep returning false until ResetFieldComboAsync clears it.
            if (pFields == null || !pFields.Any(p => !string.IsNullOrWhiteSpace(p))) return false;

            // The empty placeholder column is added first, ahead of the real fields, and
            // CreateDefaultAdvancedExpression uses it as its field.
            await AddAdvancedFilterColumnAsync(AdvancedEmptyFieldName, m_pContext.DataSourceType);
            foreach (string sField in pFields.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                await AddAdvancedFilterColumnAsync(sField, m_pContext.DataSourceType);
            }
            return true;
        }

        /// <summary>
        /// Adds columns for every field an expression uses that the advanced filter does not yet
        /// have, including the second field of field-to-field comparisons. The expression is
        /// wrapped in a temporary QueryInfo only to reuse its condition flattening.
        /// </summary>
        private async Task AddMissingAdvancedExpressionColumnsAsync(QueryExpressionInfo pExpression)
        {
            if (pExpression == null) return;
            QueryInfo pQueryInfo = new QueryInfo(m_pContext.AssetType)
            {
                DataSourceType = m_pContext.DataSourceType,
                QueryExpression = pExpression
            };
            foreach (QueryExpressionInfo pCondition in pQueryInfo.GetConditionExpressions())
            {
                if (string.IsNullOrWhiteSpace(pCondition.Field)) continue;
                DataSourceType nDataSourceType = m_pContext.DataSourceType;
                if (!HasAdvancedFilterColumn(pCondition.Field, nDataSourceType)) await AddAdvancedFilterColumnAsync(pCondition.Field, nDataSourceType);
                if (!QueryInfo.IsFieldOperand(pCondition) || string.IsNullOrWhiteSpace(pCondition.CompareField)) continue;
                if (!HasAdvancedFilterColumn(pCondition.CompareField, nDataSourceType)) await AddAdvancedFilterColumnAsync(pCondition.CompareField, nDataSourceType);
            }
        }

        /// <summary>
        /// Presence is checked against the key map, not the filter control's column list.
        /// </summary>
        private bool HasAdvancedFilterColumn(string sField, DataSourceType nDataSourceType)
        {
            string sKey = GetAdvancedColumnKey(sField, nDataSourceType);
            return m_pAdvancedColumnDataSources.ContainsKey(sKey);
        }

        /// <summary>
        /// Builds a blank EqualTo condition on the placeholder field, carrying over the data
        /// source, field type, table choice, layer name and ID field from the current context.
        /// </summary>
        private QueryExpressionInfo CreateDefaultAdvancedExpression()
        {
            string sField = GetDefaultAdvancedField();
            QueryExpressionInfo pExpression = QueryExpressionInfo.Condition(sField, CompareFieldOperation.EqualTo, null, "", null, GetValueType(sField));
            pExpression.DataSourceType = m_pContext.DataSourceType;
            pExpression.FieldType = m_pContext.FieldType;
            pExpression.ConditionTable = m_pContext.ConditionTable;
            pExpression.DetailTableType = m_pContext.DetailTableType;
            pExpression.LayerName = m_pContext.LayerName;
            pExpression.IDField = m_pContext.IDField;
            return pExpression;
        }

        private string GetDefaultAdvancedField()
        {
            return AdvancedEmptyFieldName;
        }

        /// <summary>
        /// Adds one unbound filter column whose editor type and clause class follow the field's
        /// value type, then records its key so it is never added twice. Blank names, a missing
        /// filter control and existing keys are ignored.
        /// </summary>
        private async Task AddAdvancedFilterColumnAsync(string sField, DataSourceType nDataSourceType)
        {
            if (string.IsNullOrWhiteSpace(sField) || filterAdvancedQuery == null || HasAdvancedFilterColumn(sField, nDataSourceType)) return;
            TrackCategoricalValueField(sField, GetKnownAdvancedValueCandidates(sField, nDataSourceType));
            QueryValueType nValueType = GetValueType(sField);
            Type pColumnType = GetFilterColumnType(nValueType);
            FilterColumnClauseClass nClauseClass = GetFilterColumnClauseClass(nValueType);
            string sCaption = GetAdvancedFieldCaption(sField, nDataSourceType);
            filterAdvancedQuery.FilterColumns.Add(new UnboundFilterColumn(sCaption, sField, pColumnType, null, nClauseClass));
            m_pAdvancedColumnDataSources[GetAdvancedColumnKey(sField, nDataSourceType)] = nDataSourceType;
        }

        /// <summary>
        /// The placeholder field gets a caption of spaces only; other names are right-padded with
        /// spaces to AdvancedFieldCaptionWidth, and a longer name is kept whole.
        /// </summary>
        private string GetAdvancedFieldCaption(string sField, DataSourceType nDataSourceType)
        {
            if (IsAdvancedEmptyField(sField)) return new string(' ', AdvancedFieldCaptionWidth);
            return sField.PadRight(AdvancedFieldCaptionWidth);
        }

        /// <summary>
        /// Example: field "Diameter" on a Layer source gives the key "Layer|Diameter".
        /// </summary>
        private string GetAdvancedColumnKey(string sField, DataSourceType nDataSourceType)
        {
            return nDataSourceType.ToString() + "|" + sField;
        }

        /// <summary>
        /// Nullable column types let a filter value be left empty. Any value type not listed,
        /// including text, maps to string.
        /// </summary>
        private Type GetFilterColumnType(QueryValueType nValueType)
        {
            switch (nValueType)
            {
                case QueryValueType.Number:
                    return typeof(double?);
                case QueryValueType.Bool:
                    return typeof(bool?);
                case QueryValueType.Date:
                case QueryValueType.DateTime:
                    return typeof(DateTime?);
            }
            return typeof(string);
        }

        /// <summary>
        /// Date and DateTime use date clauses, Number and Bool use generic clauses, and every other
        /// type uses string clauses.
        /// </summary>
        private FilterColumnClauseClass GetFilterColumnClauseClass(QueryValueType nValueType)
        {
            switch (nValueType)
            {
                case QueryValueType.Date:
                case QueryValueType.DateTime:
                    return FilterColumnClauseClass.DateTime;
                case QueryValueType.Number:
                case QueryValueType.Bool:
                    return FilterColumnClauseClass.Generic;
            }
            return FilterColumnClauseClass.String;
        }

        /// <summary>
        /// Case-insensitive comparison with the placeholder field name.
        /// </summary>
        private bool IsAdvancedEmptyField(string sField)
        {
            return string.Equals(sField, AdvancedEmptyFieldName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parses a where clause into a condition tree, or returns null when tokens remain after a
        /// full expression. The token list and index are shared fields read by the recursive parse
        /// methods, so both are reset before parsing.
        /// </summary>
        private QueryExpressionInfo ParseArcGisWhereClause(string sSql)
        {
            m_pSqlTokens = TokenizeArcGisWhereClause(sSql);
            m_nSqlTokenIndex = 0;
            QueryExpressionInfo pParsed = ParseSqlOrExpression();
            return CurrentSqlToken().Type == SqlTokenType.End ? pParsed : null;
        }

        /// <summary>
        /// Splits a where clause into tokens and always ends the list with an End token, so the
        /// parser can look one token ahead without a bounds check. A null or empty input gives only
        /// the End token.
        /// </summary>
        private List<SqlToken> TokenizeArcGisWhereClause(string sSql)
        {
            List<SqlToken> pTokens = new List<SqlToken>();
            int nLength = sSql?.Length ?? 0;
            int nIndex = 0;
            while (nIndex < nLength)
            {
                char cChar = sSql[nIndex];
                if (char.IsWhiteSpace(cChar))
                {
                    nIndex++;
                    continue;
                }

                if (cChar == '(')
                {
                    pTokens.Add(new SqlToken() { Type = SqlTokenType.OpenParen, Text = "(" });
                    nIndex++;
                    continue;
                }

                if (cChar == ')')
                {
                    pTokens.Add(new SqlToken() { Type = SqlTokenType.CloseParen, Text = ")" });
                    nIndex++;
                    continue;
                }

                if (cChar == ',')
                {
                    pTokens.Add(new SqlToken() { Type = SqlTokenType.Comma, Text = "," });
                    nIndex++;
                    continue;
                }

                // Single and double quotes both start a String token; a doubled quote inside means
                // one literal quote. Example: 'O''Brien' becomes O'Brien. An unclosed quote takes
                // the rest of the input.
                if (cChar == '\'' || cChar == '"')
                {
                    char cQuote = cChar;
                    StringBuilder pString = new StringBuilder();
                    nIndex++;
                    while (nIndex < nLength)
                    {
                        if (sSql[nIndex] == cQuote)
                        {
                            if (nIndex + 1 < nLength && sSql[nIndex + 1] == cQuote)
                            {
                                pString.Append(cQuote);
                                nIndex += 2;
                                continue;
                            }
                            nIndex++;
                            break;
                        }
                        pString.Append(sSql[nIndex]);
                        nIndex++;
                    }
                    pTokens.Add(new SqlToken() { Type = SqlTokenType.String, Text = pString.ToString() });
                    continue;
                }

                // A bracketed name becomes one Word token even if it holds spaces. Example: [Pipe
                // Size] becomes "Pipe Size". A missing closing bracket takes the rest of the
                // input.
                if (cChar == '[')
                {
                    int nStart = ++nIndex;
                    while (nIndex < nLength && sSql[nIndex] != ']') nIndex++;
                    pTokens.Add(new SqlToken() { Type = SqlTokenType.Word, Text = sSql.Substring(nStart, nIndex - nStart).Trim() });
                    if (nIndex < nLength && sSql[nIndex] == ']') nIndex++;
                    continue;
                }

                // Two-character operators are read when '=' follows any of these characters, or
                // '>' follows '<'. Example: "<=", ">=", "!=", "==" and "<>" each form one token,
                // while "><" becomes two.
                if ("=<>!".IndexOf(cChar) >= 0)
                {
                    string sOperator = cChar.ToString();
                    if (nIndex + 1 < nLength && (sSql[nIndex + 1] == '=' || (cChar == '<' && sSql[nIndex + 1] == '>')))
                    {
                        sOperator += sSql[++nIndex].ToString();
                    }
                    pTokens.Add(new SqlToken() { Type = SqlTokenType.Operator, Text = sOperator });
                    nIndex++;
                    continue;
                }

                int nStart2 = nIndex;
                while (nIndex < nLength && !char.IsWhiteSpace(sSql[nIndex]) && "()<>=!,".IndexOf(sSql[nIndex]) < 0) nIndex++;
                string sWord = sSql.Substring(nStart2, nIndex - nStart2).Trim();
                double dValue;
                // A word that parses as an invariant-culture number, such as "-2" or "1.5e3",
                // becomes a Number token; the stored text goes through NormalizeSqlFieldName in
                // both cases.
                pTokens.Add(new SqlToken()
                {
                    Type = double.TryParse(sWord, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) ? SqlTokenType.Number : SqlTokenType.Word,
                    Text = NormalizeSqlFieldName(sWord)
                });
            }
            pTokens.Add(new SqlToken() { Type = SqlTokenType.End, Text = "" });
            return pTokens;
        }

        /// <summary>
        /// OR binds looser than AND because each operand is parsed as an AND expression. Example:
        /// "A=1 OR B=2 AND C=3" becomes OR(A=1, AND(B=2, C=3)).
        /// </summary>
        private QueryExpressionInfo ParseSqlOrExpression()
        {
            QueryExpressionInfo pLeft = ParseSqlAndExpression();
            while (MatchSqlWord("OR"))
            {
                QueryExpressionInfo pRight = ParseSqlAndExpression();
                // Operands are folded from left to right; TryMergeTextPatternList is tried first,
                // and a flattened group is built only when it returns null.
                pLeft = TryMergeTextPatternList(pLeft, pRight, QueryLogicalOperator.Or) ?? CreateFlattenedSqlGroup(QueryLogicalOperator.Or, pLeft, pRight);
            }
            return pLeft;
        }

        /// <summary>
        /// Handles AND chains between primary expressions, using the same merge-then-group fold as
        /// the OR level.
        /// </summary>
        private QueryExpressionInfo ParseSqlAndExpression()
        {
            QueryExpressionInfo pLeft = ParseSqlPrimaryExpression();
            while (MatchSqlWord("AND"))
            {
                QueryExpressionInfo pRight = ParseSqlPrimaryExpression();
                pLeft = TryMergeTextPatternList(pLeft, pRight, QueryLogicalOperator.And) ?? CreateFlattenedSqlGroup(QueryLogicalOperator.And, pLeft, pRight);
            }
            return pLeft;
        }
    }
}
