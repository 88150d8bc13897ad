/*
 * Part of the query editor control that moves queries between saved QueryInfo objects and the
 * DevExpress filter control `filterAdvancedQuery`, and sizes that control inside its scrollable
 * panel. Loading paths (LoadQueryAsync, LoadExpressionSqlAsync, SetContextAsync) share one order:
 * set `m_pContext`, reset the field combo, ensure the filter columns exist, then assign
 * FilterCriteria and schedule a scroll adjustment. Reading goes the other way: BuildQueryInfo
 * commits any open value editor, rebuilds an expression tree from the criteria and stamps the
 * current context onto it. The state they share is `m_pAdvancedExpression`, the last known
 * expression, which each build overwrites and later builds restore details from. The semantic
 * methods let callers list, edit and reload single conditions by zero-based index.
 */
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Mapping;

namespace CyneTra.AssetModule
{
    public partial class QueryEditorControl : UserControl, IMessageFilter
    {
        /// <summary>
        /// Walks the previous and new expression trees side by side and resets the right-hand side
        /// of any condition whose field changed to an empty constant typed for the new field. It
        /// returns true if at least one condition was reset. Field names compare
        /// case-insensitively, so "Status" to "STATUS" keeps the values. Example: previous group
        /// [A=1, B=2] and new group [A=1, C=2] resets only the second child and returns true.
        /// </summary>
        private bool ClearAdvancedValuesForChangedFields(QueryExpressionInfo pPreviousExpression, QueryExpressionInfo pNewExpression)
        {
            if (pPreviousExpression == null || pNewExpression == null)
                return false;

            if (pPreviousExpression.IsCondition && pNewExpression.IsCondition)
            {
                if (string.Equals(pPreviousExpression.Field, pNewExpression.Field, StringComparison.OrdinalIgnoreCase))
                    return false;

                pNewExpression.CompareValue = null;
                pNewExpression.Value = "";
                pNewExpression.Values = null;
                pNewExpression.RightOperandType = QueryRightOperandType.Constant;
                pNewExpression.CompareField = null;
                pNewExpression.ValueType = GetValueType(pNewExpression.Field);
                return true;
            }

            // A condition paired with a group, or two nodes that are not both groups, is left
            // untouched and counts as unchanged.
            if (!pPreviousExpression.IsGroup || !pNewExpression.IsGroup)
                return false;

            bool bChanged = false;
            // Only index-aligned pairs are compared; with 3 previous and 2 new children, only the
            // first 2 pairs are checked.
            int nCount = Math.Min(pPreviousExpression.Children?.Count ?? 0, pNewExpression.Children?.Count ?? 0);
            for (int i = 0; i < nCount; i++)
            {
                // The non-short-circuit |= visits every child pair even after one has already
                // reported a change.
                bChanged |= ClearAdvancedValuesForChangedFields(pPreviousExpression.Children[i], pNewExpression.Children[i]);
            }

            return bChanged;
        }

        private bool CanApplyAdvancedExpressionChange(QueryExpressionInfo pPreviousExpression, QueryExpressionInfo pNewExpression)
        {
            return true;
        }

        /// <summary>
        /// Finds the first condition with the same field and the same data context. Field, layer
        /// name and ID field compare case-insensitively with null treated as empty; the other
        /// members use plain equality. The result is null when the list is null or nothing matches,
        /// and pCondition must be non-null whenever the list has items.
        /// </summary>
        private QueryExpressionInfo FindConditionByContextAndField(IEnumerable<QueryExpressionInfo> pConditions, QueryExpressionInfo pCondition)
        {
            return pConditions?.FirstOrDefault(p =>
                string.Equals(p.Field, pCondition.Field, StringComparison.OrdinalIgnoreCase)
                && p.DataSourceType == pCondition.DataSourceType
                && p.FieldType == pCondition.FieldType
                && p.ConditionTable == pCondition.ConditionTable
                && p.DetailTableType == pCondition.DetailTableType
                && string.Equals(p.LayerName ?? "", pCondition.LayerName ?? "", StringComparison.OrdinalIgnoreCase)
                && string.Equals(p.IDField ?? "", pCondition.IDField ?? "", StringComparison.OrdinalIgnoreCase));
        }

        private bool IsProtectedAdvancedCondition(QueryExpressionInfo pCondition)
        {
            return false;
        }

        private void SetupValidateButton()
        {
            // Validation from the button always asks for the count.
            btnValidate.Click += async (s, e) => await ValidateQueryAsync(true);
        }

        private void SetupCompareValueCombo(ComboBoxEdit pCombo)
        {
            pCombo.SelectedIndexChanged += (s, e) => ClearSampleNoticeSelection(pCombo);
        }

        /// <summary>
        /// Stops a sample-notice or load-all placeholder item from staying selected by resetting
        /// the combo to its first item and clearing its value and text. It does nothing while a
        /// query is loading. The m_bClearingSampleNotice flag stops the SelectedIndexChanged raised
        /// by the reset from running this method again.
        /// </summary>
        private void ClearSampleNoticeSelection(ComboBoxEdit pCombo)
        {
            if (m_bLoading || m_bClearingSampleNotice)
                return;

            if (pCombo.SelectedItem is not QueryValueDisplayItem pItem ||
                (!pItem.IsSampleNotice && !pItem.IsLoadAllValues))
            {
                return;
            }

            try
            {
                m_bClearingSampleNotice = true;
                // An empty item list gives -1, which leaves nothing selected.
                pCombo.SelectedIndex = pCombo.Properties.Items.Count > 0 ? 0 : -1;
                pCombo.EditValue = "";
                pCombo.Text = "";
            }
            finally
            {
                // Cleared in finally so a throwing setter cannot leave later clears blocked.
                m_bClearingSampleNotice = false;
            }
        }

        /// <summary>
        /// Stretches the advanced panel from its top to the bottom of the client area, with a 20 px
        /// minimum. The 58x27 validate button is pinned to the panel's top-right corner, inset by
        /// RightPadding. Example: client height 300 and panel top 40 give a panel height of 260.
        /// </summary>
        private void LayoutControls()
        {
            if (pnlAdvancedQuery != null)
            {
                int nHeight = Math.Max(20, ClientSize.Height - pnlAdvancedQuery.Top);

                pnlAdvancedQuery.Size = new Size(ClientSize.Width, nHeight);
                btnValidate.Location = new Point(Math.Max(0, pnlAdvancedQuery.ClientSize.Width - 58 - RightPadding), 0);
                btnValidate.Size = new Size(58, 27);
            }

            AdjustAdvancedFilterScroll();
        }

        /// <summary>
        /// Works out how tall the filter control must be and lets this control, rather than the
        /// panel, provide the scroll range. The estimate is (node height + separator) × node count
        /// + 16; the measured content bottom + 8 replaces it when that is larger. Example: 3 nodes,
        /// height 24, separator 4 give 28×3+16 = 100. With an 80 px viewport the panel becomes 100
        /// tall, a vertical scrollbar is needed, and the filter width loses 74 px for the button
        /// plus the scrollbar width.
        /// </summary>
        private void AdjustAdvancedFilterScroll()
        {
            if (pnlAdvancedQuery == null || filterAdvancedQuery == null)
                return;

            // 74 px is held back only while the validate button exists and is visible.
            int nValidateButtonWidth = btnValidate != null && btnValidate.Visible ? 74 : 0;
            int nCriteriaNodes = Math.Max(1, CountCriteriaNodes(filterAdvancedQuery.FilterCriteria));
            int nCaptionHeight = Math.Max(
                AdvancedValueCaptionWidth,
                filterAdvancedQuery.FilterViewInfo?.NodeHeight ?? AdvancedValueCaptionWidth);
            int nNodeSeparatorHeight = Math.Max(0, filterAdvancedQuery.NodeSeparatorHeight);
            int nRequiredHeight = ((nCaptionHeight + nNodeSeparatorHeight) * nCriteriaNodes) + 16;
            int nContentBottom = GetAdvancedFilterContentBottom() + 8;
            // A measured bottom is used only when it is positive and lies inside the filter's
            // current height. With no view info it is 0+8 = 8, which never beats the estimate.
            if (nContentBottom > 0 && nContentBottom < filterAdvancedQuery.Height)
                nRequiredHeight = Math.Max(nRequiredHeight, nContentBottom);
            int nViewportHeight = Math.Max(1, ClientSize.Height - pnlAdvancedQuery.Top);
            int nPanelHeight = Math.Max(nViewportHeight, nRequiredHeight);
            bool bHasVerticalScroll = nPanelHeight > nViewportHeight;
            int nVerticalScrollWidth = bHasVerticalScroll ? SystemInformation.VerticalScrollBarWidth : 0;
            int nFilterWidth = Math.Max(50, ClientSize.Width - nValidateButtonWidth - nVerticalScrollWidth);

            // The panel's own scrolling is turned off; scrolling comes only from this control's
            // AutoScrollMinSize set below.
            pnlAdvancedQuery.AutoScroll = false;
            pnlAdvancedQuery.AutoScrollMinSize = Size.Empty;
            pnlAdvancedQuery.Size = new Size(ClientSize.Width - nVerticalScrollWidth, nPanelHeight);
            filterAdvancedQuery.Location = new Point(0, 0);
            filterAdvancedQuery.Size = new Size(nFilterWidth, nPanelHeight);

            // When the content fits, an empty size removes the scroll range.
            AutoScrollMinSize = bHasVerticalScroll
                ? new Size(ClientSize.Width, pnlAdvancedQuery.Bottom)
                : Size.Empty;
        }

        /// <summary>
        /// BeginInvoke needs a window handle, so before the handle exists (or after disposal) the
        /// adjustment runs at once and is marked pending. Otherwise it is posted to the message
        /// loop. That posted pass queues one more pass behind it, so the sizes are worked out again
        /// after messages raised by the first resize have been handled.
        /// </summary>
        private void ScheduleAdvancedFilterScrollAdjustment()
        {
            if (!IsHandleCreated || IsDisposed)
            {
                m_bPendingAdvancedScrollAdjustment = true;
                AdjustAdvancedFilterScroll();
                return;
            }

            BeginInvoke(new Action(() =>
            {
                m_bPendingAdvancedScrollAdjustment = false;
                AdjustAdvancedFilterScroll();
                BeginInvoke(new Action(AdjustAdvancedFilterScroll));
            }));
        }

        /// <summary>
        /// Measures how far the filter's drawn content reaches by reading every instance property
        /// of its view info through reflection. It keeps the largest Bottom of any Rectangle or
        /// IEnumerable&lt;Rectangle&gt; value. Properties whose getters throw are skipped, and no
        /// view info gives 0.
        /// </summary>
        private int GetAdvancedFilterContentBottom()
        {
            object pViewInfo = filterAdvancedQuery?.FilterViewInfo;
            if (pViewInfo == null)
                return 0;

            int nBottom = 0;
            BindingFlags tFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (PropertyInfo pProperty in pViewInfo.GetType().GetProperties(tFlags))
            {
                try
                {
                    object pValue = pProperty.GetValue(pViewInfo);
                    if (pValue is Rectangle pRect)
                    {
                        nBottom = Math.Max(nBottom, pRect.Bottom);
                        continue;
                    }

                    if (pValue is IEnumerable<Rectangle> pRects)
                    {
                        foreach (Rectangle pItem in pRects)
                            nBottom = Math.Max(nBottom, pItem.Bottom);
                    }
                }
                catch
                {
                }
            }

            return nBottom;
        }

        /// <summary>
        /// Counts rows for the height estimate: a group counts itself plus its operands, Between
        /// counts 2, and anything else, including null, counts 1. Example: And(A=1, Between(B,1,5))
        /// gives 1+1+2 = 4.
        /// </summary>
        private int CountCriteriaNodes(CriteriaOperator pCriteria)
        {
            if (pCriteria is null)
                return 1;

            if (pCriteria is GroupOperator pGroup)
                return 1 + pGroup.Operands.Sum(p => CountCriteriaNodes(p));

            if (pCriteria is BetweenOperator)
                return 2;

            return 1;
        }

        /// <summary>
        /// Fills the operator combo with 14 fixed captions and turns off typing, so only listed
        /// operators can be chosen.
        /// </summary>
        private void SetupOperationCombo(ComboBoxEdit pCombo)
        {
            pCombo.Properties.Items.Clear();
            pCombo.Properties.Items.Add("=");
            pCombo.Properties.Items.Add(">");
            pCombo.Properties.Items.Add(">=");
            pCombo.Properties.Items.Add("<");
            pCombo.Properties.Items.Add("<=");
            pCombo.Properties.Items.Add("<>");
            pCombo.Properties.Items.Add("Contains");
            pCombo.Properties.Items.Add("Is null");
            pCombo.Properties.Items.Add("Is not null");
            pCombo.Properties.Items.Add("Does not contain");
            pCombo.Properties.Items.Add("Begins with");
            pCombo.Properties.Items.Add("Ends with");
            pCombo.Properties.Items.Add("Contains the text");
            pCombo.Properties.Items.Add("Does not contain the text");
            pCombo.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            // "=" is selected before the handler is attached, so this first selection does not
            // call UpdateVisibility.
            pCombo.SelectedIndex = 0;
            pCombo.SelectedIndexChanged += (s, e) => UpdateVisibility();
        }

        /// <summary>
        /// Passing null lists every field the editor offers as a left-hand operand.
        /// </summary>
        public IReadOnlyList<string> GetSemanticFields()
            => GetAvailableAdvancedFieldOperands(null);

        /// <summary>
        /// Calls BuildQueryInfo, which commits the open editor and overwrites m_pAdvancedExpression
        /// as a side effect. Each condition is reported with its zero-based position in
        /// GetConditionExpressions order. Value falls back to the normalized CompareValue when
        /// Value is null, and the compare-field list is computed for that condition's own field.
        /// </summary>
        public IReadOnlyList<SavedQueryConditionValue> GetSemanticConditions()
            => [.. BuildQueryInfo().GetConditionExpressions().Select((condition, index) => new SavedQueryConditionValue
            {
                Index = index,
                Field = condition.Field,
                Operator = condition.Operation.ToString(),
                RightOperandType = condition.RightOperandType.ToString(),
                Value = condition.Value ?? QueryInfo.NormalizePortableValue(condition.CompareValue),
                CompareField = condition.CompareField,
                AvailableCompareFields = GetAvailableAdvancedFieldOperands(condition.Field),
            })];

        /// <summary>
        /// Checks the requested field against GetSemanticFields (case-insensitive), then parses the
        /// operator and operand type. A field operand also needs an operator that allows one and a
        /// compare field available for that left field. The edit is applied to a query built from
        /// the current criteria, so other conditions keep their current values. The result is then
        /// reloaded through LoadQueryAsync with the given context.
        /// </summary>
        public async Task SetSemanticConditionAsync(
            SavedQueryConditionValue value,
            QueryEditorContext context)
        {
            if (!GetSemanticFields().Contains(value.Field, StringComparer.OrdinalIgnoreCase))
                throw SavedQuerySemanticInput.Error($"Unknown or unavailable field '{value.Field}'.", "unknown", "value.field", "a current availableFields member", value.Field);

            var operation = SavedQuerySemanticInput.ReadOperator(value.Operator);
            var operandType = SavedQuerySemanticInput.ReadOperandType(value.RightOperandType);
            if (operandType == QueryRightOperandType.Field
                && (!CanUseFieldOperand(operation) || !IsAvailableAdvancedFieldOperand(value.Field, value.CompareField)))
                throw SavedQuerySemanticInput.Error("The comparison field or operator is unavailable for a field operand.", "unavailable", "value.compareField", "a native-supported field operand and comparison operator", value.CompareField, "Read the current condition's availableCompareFields and use a native-supported operator; field compatibility remains native-owned.");

            var query = BuildQueryInfo();
            ApplySemanticCondition(query, value, operation, operandType, GetValueType(value.Field));
            await LoadQueryAsync(query, context);
        }

        /// <summary>
        /// Overwrites one condition, chosen by zero-based index, with a semantic value. An empty
        /// query accepts only index 0, which first creates a single condition. Example: a query
        /// with 2 conditions and Index 2 throws outOfRange.
        /// </summary>
        internal static void ApplySemanticCondition(
            QueryInfo query,
            SavedQueryConditionValue value,
            CompareFieldOperation operation,
            QueryRightOperandType operandType,
            QueryValueType valueType)
        {
            var conditions = query.GetConditionExpressions();
            if (conditions.Count == 0 && value.Index == 0)
            {
                query.QueryExpression = QueryExpressionInfo.Condition(value.Field, operation, null, null, null, valueType);
                conditions = query.GetConditionExpressions();
            }
            // Checked after the empty-query case, so index 0 on an empty query passes once its
            // condition exists.
            if (value.Index < 0 || value.Index >= conditions.Count)
                throw SavedQuerySemanticInput.Error("Condition index is outside the current query.", "outOfRange", "value.index", "a zero-based current condition index, or zero to initialize an empty query", value.Index);

            var condition = conditions[value.Index];
            condition.Field = value.Field;
            condition.Operation = operation;
            condition.RightOperandType = operandType;
            // Only a field operand keeps a compare field, and only a constant keeps a value; for
            // any other operand type both become null.
            condition.CompareField = operandType == QueryRightOperandType.Field ? value.CompareField : null;
            condition.Value = operandType == QueryRightOperandType.Constant ? value.Value : null;
            // The typed compare value and value list are cleared, so an earlier value cannot
            // survive beside the new Value.
            condition.CompareValue = null;
            condition.Values = null;
            condition.ValueType = valueType;
        }

        /// <summary>
        /// Replaces the editor's content with a saved query. m_bLoading stays set for the whole
        /// load, so handlers such as ClearSampleNoticeSelection skip. A null context becomes an
        /// empty one, and a null query with available fields gets the default expression. With no
        /// fields and no query, the criteria are cleared.
        /// </summary>
        public async Task LoadQueryAsync(QueryInfo pQueryInfo, QueryEditorContext pContext)
        {
            m_bLoading = true;
            m_pContext = pContext ?? new QueryEditorContext();
            m_pAdvancedFieldOperandSelections.Clear();
            pQueryInfo?.EnsurePortableValues();
            await ResetFieldComboAsync();

            QueryExpressionInfo pExpression = pQueryInfo?.GetExecutableExpression();
            pQueryInfo?.ApplyQueryContextToExpression(pExpression);

            bool bHasAvailableFields = await EnsureAdvancedFilterColumnsAsync();
            if (pExpression == null)
                pExpression = bHasAvailableFields ? CreateDefaultAdvancedExpression() : null;
            // Columns for fields used by the expression are added before the criteria are
            // assigned, so every criterion has a column to bind to.
            if (bHasAvailableFields)
                await AddMissingAdvancedExpressionColumnsAsync(pExpression);

            filterAdvancedQuery.FilterCriteria = pExpression == null ? null : BuildCriteriaFromExpression(pExpression);
            m_pAdvancedExpression = pExpression;
            ScheduleAdvancedFilterScrollAdjustment();
            m_bAdvancedModeActive = true;

            // The flag is cleared before UpdateVisibility, so that call runs as an ordinary
            // update.
            m_bLoading = false;
            UpdateVisibility();
        }

        /// <summary>
        /// Parses an ArcGIS where clause into the editor. It returns null on success, a message
        /// when no fields exist or the clause cannot be parsed, and also null for blank input,
        /// which leaves the editor untouched. The loaded-columns flag is cleared before
        /// EnsureAdvancedFilterColumnsAsync runs. Unlike LoadQueryAsync, it does not set m_bLoading
        /// or the advanced-mode flag.
        /// </summary>
        public async Task<string> LoadExpressionSqlAsync(string sExpressionSql, QueryEditorContext pContext)
        {
            if (string.IsNullOrWhiteSpace(sExpressionSql))
                return null;

            m_pContext = pContext ?? new QueryEditorContext();
            m_bAdvancedColumnsLoaded = false;
            m_pAdvancedFieldOperandSelections.Clear();
            await ResetFieldComboAsync();

            bool bHasAvailableFields = await EnsureAdvancedFilterColumnsAsync();
            if (!bHasAvailableFields)
                return "No query fields are available for the selected datasource.";

            QueryExpressionInfo pExpression = ParseArcGisWhereClause(sExpressionSql);
            if (pExpression == null)
                return "The expression is not in a supported query format.";

            QueryInfo pQueryInfo = new QueryInfo(m_pContext.AssetType)
            {
                DataSourceType = m_pContext.DataSourceType,
                FieldType = m_pContext.FieldType,
                ConditionTable = m_pContext.ConditionTable,
                DetailTableType = m_pContext.DetailTableType,
                LayerName = m_pContext.LayerName,
                IDField = m_pContext.IDField,
                QueryMode = QueryEditorMode.Advanced,
                QueryExpression = pExpression
            };
            // This QueryInfo only stamps the context onto the parsed expression and normalizes its
            // values; only pExpression is kept afterwards.
            pQueryInfo.ApplyQueryContextToExpression(pExpression);
            pQueryInfo.EnsurePortableValues();

            await AddMissingAdvancedExpressionColumnsAsync(pExpression);
            // The restoring flag is held only while the criteria are assigned, and cleared in
            // finally even if building them throws.
            m_bRestoringAdvancedCriteria = true;
            try
            {
                filterAdvancedQuery.FilterCriteria = BuildCriteriaFromExpression(pExpression);
                m_pAdvancedExpression = pExpression;
            }
            finally
            {
                m_bRestoringAdvancedCriteria = false;
            }
            ScheduleAdvancedFilterScrollAdjustment();
            UpdateVisibility();

            return null;
        }

        /// <summary>
        /// Switches the data context while keeping the user's expression when nothing that defines
        /// it changed. Each change flag is false when either context is null. Layer and ID-field
        /// changes count only for the two external source types and compare case-insensitively. Any
        /// change, or an empty expression, replaces the expression with the default, and no
        /// available fields clears it.
        /// </summary>
        public async Task SetContextAsync(QueryEditorContext pContext)
        {
            QueryEditorContext pPreviousContext = m_pContext;
            bool bDataSourceChanged = pPreviousContext != null && pContext != null
                && pPreviousContext.DataSourceType != pContext.DataSourceType;
            bool bAssetTypeChanged = pPreviousContext != null && pContext != null
                && pPreviousContext.AssetType != pContext.AssetType;
            bool bConditionTableChanged = pPreviousContext != null && pContext != null
                && pPreviousContext.ConditionTable != pContext.ConditionTable;
            bool bDetailTableChanged = pPreviousContext != null && pContext != null
                && pPreviousContext.DetailTableType != pContext.DetailTableType;
            bool bExternalSourceChanged = IsExternalArcGisDataSource(pContext?.DataSourceType)
                && pPreviousContext != null && pContext != null
                && (!string.Equals(pPreviousContext.LayerName ?? "", pContext.LayerName ?? "", StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(pPreviousContext.IDField ?? "", pContext.IDField ?? "", StringComparison.OrdinalIgnoreCase));

            // Runs while m_pContext still holds the previous context, so current edits are
            // captured with the context they were made in.
            UpdateAdvancedExpressionFromCriteria();

            m_pContext = pContext ?? new QueryEditorContext();
            m_bAdvancedColumnsLoaded = false;
            // Value candidates and the column flag are reset on every call, but field-operand
            // selections only when a defining part of the context changed.
            m_pAdvancedValueCandidates.Clear();
            if (bDataSourceChanged || bAssetTypeChanged || bConditionTableChanged || bDetailTableChanged || bExternalSourceChanged)
                m_pAdvancedFieldOperandSelections.Clear();
            await ResetFieldComboAsync();

            bool bHasAvailableFields = await EnsureAdvancedFilterColumnsAsync();
            if (!bHasAvailableFields)
            {
                m_pAdvancedExpression = null;
                filterAdvancedQuery.FilterCriteria = null;
            }
            else if (bDataSourceChanged || bAssetTypeChanged || bConditionTableChanged || bDetailTableChanged || bExternalSourceChanged || IsEmptyAdvancedExpression(m_pAdvancedExpression))
            {
                m_pAdvancedExpression = CreateDefaultAdvancedExpression();
                filterAdvancedQuery.FilterCriteria = BuildCriteriaFromExpression(m_pAdvancedExpression);
            }
            else
            {
                // Used only to stamp the new context onto the kept expression before it is rebuilt
                // into criteria.
                QueryInfo pQueryInfo = new QueryInfo(m_pContext.AssetType)
                {
                    DataSourceType = m_pContext.DataSourceType,
                    FieldType = m_pContext.FieldType,
                    ConditionTable = m_pContext.ConditionTable,
                    DetailTableType = m_pContext.DetailTableType,
                    LayerName = m_pContext.LayerName,
                    IDField = m_pContext.IDField,
                    QueryExpression = m_pAdvancedExpression
                };
                pQueryInfo.ApplyQueryContextToExpression(m_pAdvancedExpression);
                filterAdvancedQuery.FilterCriteria = BuildCriteriaFromExpression(m_pAdvancedExpression);
            }
            ScheduleAdvancedFilterScrollAdjustment();

            UpdateVisibility();
        }

        private bool IsExternalArcGisDataSource(DataSourceType? nDataSourceType)
        {
            // Both ExternalArcGis and AssetCollection count as external, so changes of layer or ID
            // field matter for both.
            return nDataSourceType == DataSourceType.ExternalArcGis || nDataSourceType == DataSourceType.AssetCollection;
        }

        /// <summary>
        /// A null node is empty, and a condition is empty when its field is blank or the
        /// placeholder IsAdvancedEmptyField accepts. A group is empty when it has no children or
        /// only empty ones. Example: a group holding a blank-field condition and an empty group is
        /// empty.
        /// </summary>
        private bool IsEmptyAdvancedExpression(QueryExpressionInfo pExpression)
        {
            if (pExpression == null)
                return true;

            if (pExpression.IsCondition)
                return IsAdvancedEmptyField(pExpression.Field) || string.IsNullOrWhiteSpace(pExpression.Field);

            return pExpression.Children == null
                || pExpression.Children.Count < 1
                || pExpression.Children.All(p => IsEmptyAdvancedExpression(p));
        }

        /// <summary>
        /// Public entry point; the editor only builds advanced-mode queries.
        /// </summary>
        public QueryInfo BuildQueryInfo()
        {
            return BuildAdvancedQueryInfo();
        }

        /// <summary>
        /// The open value editor is committed first, so a value still being typed is included. The
        /// new tree gets field operands and multi-value operations restored from the previous
        /// m_pAdvancedExpression. It is then stamped with the current context, normalized, and
        /// stored back, so the next build restores from this one.
        /// </summary>
        private QueryInfo BuildAdvancedQueryInfo()
        {
            CommitActiveAdvancedValueEditor();
            QueryExpressionInfo pExpression = BuildExpressionFromCriteria(filterAdvancedQuery.FilterCriteria);
            RestoreKnownFieldOperands(pExpression, m_pAdvancedExpression);
            RestoreKnownMultiValueOperations(pExpression, m_pAdvancedExpression);

            QueryInfo pQueryInfo = new QueryInfo(m_pContext.AssetType)
            {
                DataSourceType = m_pContext.DataSourceType,
                FieldType = m_pContext.FieldType,
                ConditionTable = m_pContext.ConditionTable,
                DetailTableType = m_pContext.DetailTableType,
                LayerName = m_pContext.LayerName,
                IDField = m_pContext.IDField,
                QueryMode = QueryEditorMode.Advanced,
                QueryExpression = pExpression
            };
            pQueryInfo.ApplyQueryContextToExpression(pQueryInfo.QueryExpression);
            pQueryInfo.EnsurePortableValues();
            m_pAdvancedExpression = pQueryInfo.QueryExpression;

            return pQueryInfo;
        }

        /// <summary>
        /// Lighter sync than BuildAdvancedQueryInfo: it restores field operands only and does not
        /// normalize values or set a mode. When the criteria give no expression, the stored
        /// expression stays as it is. A caller may pass an already built expression instead.
        /// </summary>
        private void UpdateAdvancedExpressionFromCriteria(QueryExpressionInfo pExpression = null)
        {
            if (filterAdvancedQuery == null)
                return;

            CommitActiveAdvancedValueEditor();

            if (pExpression == null)
                pExpression = BuildExpressionFromCriteria(filterAdvancedQuery.FilterCriteria);
            if (pExpression == null)
                return;

            RestoreKnownFieldOperands(pExpression, m_pAdvancedExpression);
            QueryInfo pQueryInfo = new QueryInfo(m_pContext.AssetType)
            {
                DataSourceType = m_pContext.DataSourceType,
                FieldType = m_pContext.FieldType,
                ConditionTable = m_pContext.ConditionTable,
                DetailTableType = m_pContext.DetailTableType,
                LayerName = m_pContext.LayerName,
                IDField = m_pContext.IDField,
                QueryExpression = pExpression
            };
            pQueryInfo.ApplyQueryContextToExpression(pExpression);
            m_pAdvancedExpression = pExpression;
        }

        /// <summary>
        /// Commits an open value editor inside the filter control. The popup is closed,
        /// checked-combo selections are copied into its value, and DoValidate and UpdateEditValue
        /// run on the editor. PostEditor and CloseEditor then run on the filter, and focus returns
        /// to it. The flag ignores nested calls while a commit is under way; methods that do not
        /// exist are skipped.
        /// </summary>
        private void CommitActiveAdvancedValueEditor()
        {
            if (m_bCommittingAdvancedValueEditor)
                return;

            BaseEdit pEditor = filterAdvancedQuery?.ActiveEditor;
            if (pEditor == null || pEditor.IsDisposed)
                return;

            try
            {
                m_bCommittingAdvancedValueEditor = true;
                if (pEditor is PopupBaseEdit pPopupEditor)
                    pPopupEditor.ClosePopup();

                if (pEditor is CheckedComboBoxEdit pCheckedCombo)
                    CommitCheckedAdvancedValueEditor(pCheckedCombo);

                InvokeNoArgEditorMethod(pEditor, "DoValidate");
                InvokeNoArgEditorMethod(pEditor, "UpdateEditValue");
                InvokeNoArgFilterMethod("PostEditor");
                InvokeNoArgFilterMethod("CloseEditor");

                filterAdvancedQuery.Focus();
            }
            finally
            {
                m_bCommittingAdvancedValueEditor = false;
            }
        }

        /// <summary>
        /// Joins the raw values of the checked items with commas, using the item itself when its
        /// Value is null and skipping blank values. Example: items A, B, C with A and C checked
        /// give "A,C". With nothing checked, values are read from the typed text instead. EditValue
        /// is set only when it differs by ordinal comparison, but Text is always refreshed.
        /// </summary>
        private void CommitCheckedAdvancedValueEditor(CheckedComboBoxEdit pCheckedCombo)
        {
            List<string> pValues = new List<string>();
            for (int i = 0; i < pCheckedCombo.Properties.Items.Count; i++)
            {
                if (pCheckedCombo.Properties.Items[i].CheckState != CheckState.Checked)
                    continue;

                string sValue = GetItemRawValue(pCheckedCombo.Properties.Items[i].Value ?? pCheckedCombo.Properties.Items[i]);
                if (!string.IsNullOrWhiteSpace(sValue))
                    pValues.Add(sValue);
            }

            if (pValues.Count < 1)
                pValues.AddRange(GetManualCheckedComboValues(pCheckedCombo));

            string sEditValue = string.Join(",", pValues);
            if (string.Equals(Convert.ToString(pCheckedCombo.EditValue), sEditValue, StringComparison.Ordinal))
            {
                pCheckedCombo.Text = sEditValue;
                return;
            }

            pCheckedCombo.EditValue = sEditValue;
            pCheckedCombo.Text = sEditValue;
        }

        /// <summary>
        /// Uses the edit value as text, or the typed Text when that is blank, splits it with
        /// NormalizePortableValues, and drops the Select-all and load-all captions regardless of
        /// case.
        /// </summary>
        private List<string> GetManualCheckedComboValues(CheckedComboBoxEdit pCheckedCombo)
        {
            string sEditValue = Convert.ToString(pCheckedCombo.EditValue);
            if (string.IsNullOrWhiteSpace(sEditValue))
                sEditValue = pCheckedCombo.Text;

            return CyneTra.Core.Info.QueryInfo.NormalizePortableValues(sEditValue)
                .Where(p => !string.Equals(p, SelectAllText, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(p, LoadAllValuesText, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// Looks up a parameterless instance method of any visibility by name; when none exists,
        /// nothing runs.
        /// </summary>
        private void InvokeNoArgEditorMethod(BaseEdit pEditor, string sMethodName)
        {
            try
            {
                MethodInfo pMethod = pEditor.GetType().GetMethod(sMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                pMethod?.Invoke(pEditor, null);
            }
            catch
            {
                // DevExpress version-specific filter editor commit methods are optional on older versions.
            }
        }

        /// <summary>
        /// A null filter control gives a null method, so nothing runs.
        /// </summary>
        private void InvokeNoArgFilterMethod(string sMethodName)
        {
            try
            {
                MethodInfo pMethod = filterAdvancedQuery?.GetType().GetMethod(sMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                pMethod?.Invoke(filterAdvancedQuery, null);
            }
            catch
            {
                // DevExpress version-specific filter commit methods are optional on older versions.
            }
        }

        /// <summary>
        /// Copies the editor's result into an existing query object, covering both legacy slots,
        /// the And flag, the mode and the expression. The target's data-context members (data
        /// source, tables, layer, ID field) are left unchanged. A null target is ignored.
        /// </summary>
        public void ApplyTo(QueryInfo pQueryInfo)
        {
            if (pQueryInfo == null)
                return;

            QueryInfo pNewQueryInfo = BuildQueryInfo();
            pQueryInfo.Field1 = pNewQueryInfo.Field1;
            pQueryInfo.FieldOperation1 = pNewQueryInfo.FieldOperation1;
            pQueryInfo.RightOperandType1 = pNewQueryInfo.RightOperandType1;
            pQueryInfo.CompareField1 = pNewQueryInfo.CompareField1;
            pQueryInfo.CompareValue1 = pNewQueryInfo.CompareValue1;
            pQueryInfo.Value1 = pNewQueryInfo.Value1;
            pQueryInfo.Values1 = pNewQueryInfo.Values1;
            pQueryInfo.Value1Type = pNewQueryInfo.Value1Type;
            pQueryInfo.Field2 = pNewQueryInfo.Field2;
            pQueryInfo.FieldOperation2 = pNewQueryInfo.FieldOperation2;
            pQueryInfo.RightOperandType2 = pNewQueryInfo.RightOperandType2;
            pQueryInfo.CompareField2 = pNewQueryInfo.CompareField2;
            pQueryInfo.CompareValue2 = pNewQueryInfo.CompareValue2;
            pQueryInfo.Value2 = pNewQueryInfo.Value2;
            pQueryInfo.Values2 = pNewQueryInfo.Values2;
            pQueryInfo.Value2Type = pNewQueryInfo.Value2Type;
            pQueryInfo.IsAnd = pNewQueryInfo.IsAnd;
            pQueryInfo.QueryMode = pNewQueryInfo.QueryMode;
            pQueryInfo.QueryExpression = pNewQueryInfo.QueryExpression;
        }

        /// <summary>
        /// A null or empty message means there is nothing to report, so no dialog is shown.
        /// </summary>
        private async Task ValidateQueryAsync(bool bIncludeCount)
        {
            string sMessage = await ValidateQueryMessageAsync(bIncludeCount);
            if (string.IsNullOrEmpty(sMessage))
                return;

            System.Windows.Forms.MessageBox.Show(this, sMessage, "Validation");
        }
    }
}
