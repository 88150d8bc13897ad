/*
 * Converts between the control's QueryExpressionInfo trees and DevExpress CriteriaOperator trees
 * for the filter editor. BuildCriteriaFromExpression walks a tree: each leaf condition becomes a
 * binary, function or unary operator, and each group becomes a GroupOperator. The reverse helpers
 * take unary, binary, function and LIKE operators back to CompareFieldOperation values. Every
 * condition built here copies its data source, table, layer and ID field from m_pContext.
 * Field-to-field comparisons are recorded in m_pAdvancedFieldOperandSelections as normalized
 * "left=>right" keys. Candidate compare fields are drawn from the keys of
 * m_pAdvancedColumnDataSources.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Data;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Behaviors;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraLayout.Utils;
using DevExpress.Utils;
using CyneTra.ArcGISNative;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;

namespace CyneTra.AssetModule
{
    public partial class QueryEditorControl : UserControl, IMessageFilter
    {
        /// <summary>
        /// Flattens a tree into its leaf conditions depth-first, appending them to pConditions in
        /// order; group nodes are not added, and a node with no child list adds nothing.
        /// </summary>
        private void AddExpressionConditions(QueryExpressionInfo pExpression, List<QueryExpressionInfo> pConditions)
        {
            if (pExpression == null || pConditions == null) return;

            if (pExpression.IsCondition)
            {
                pConditions.Add(pExpression);
                return;
            }

            foreach (var pChild in pExpression.Children ?? new List<QueryExpressionInfo>())
                AddExpressionConditions(pChild, pConditions);
        }

        private QueryExpressionInfo BuildExpressionFromUnaryOperator(UnaryOperator pUnary)
        {
            if (pUnary == null) return null;

            // IsNull becomes an IsNone condition, but only when the operand is an OperandProperty
            // naming a real field; a non-property operand or the advanced empty placeholder yields
            // null.
            if (pUnary.OperatorType == UnaryOperatorType.IsNull)
            {
                var sField = GetOperandField(pUnary.Operand);
                if (IsAdvancedEmptyField(sField) || string.IsNullOrWhiteSpace(sField)) return null;
                return CreateConditionExpression(sField, CompareFieldOperation.IsNone, null, null, null, GetValueType(sField));
            }

            // Unary types other than IsNull and Not are not translated and produce null.
            if (pUnary.OperatorType != UnaryOperatorType.Not) return null;

            // Not is only undone when its operand is a single condition, by swapping that
            // condition's operation for NegateOperation's result; a negated group returns null.
            var pChild = BuildExpressionFromCriteria(pUnary.Operand);
            if (pChild == null || !pChild.IsCondition) return null;

            pChild.Operation = NegateOperation(pChild.Operation);
            return pChild;
        }

        /// <summary>
        /// Stamping the current context on each condition is what AreSameCondition later compares,
        /// so conditions built under a different context never count as the same.
        /// </summary>
        private QueryExpressionInfo CreateConditionExpression(string sField, CompareFieldOperation nOperation, object pCompareValue, string sValue, List<string> pValues, QueryValueType nValueType)
        {
            var pCondition = QueryExpressionInfo.Condition(sField, nOperation, pCompareValue, sValue, pValues, nValueType);
            pCondition.DataSourceType = m_pContext.DataSourceType;
            pCondition.FieldType = m_pContext.FieldType;
            pCondition.ConditionTable = m_pContext.ConditionTable;
            pCondition.DetailTableType = m_pContext.DetailTableType;
            pCondition.LayerName = m_pContext.LayerName;
            pCondition.IDField = m_pContext.IDField;
            return pCondition;
        }

        /// <summary>
        /// The right side is another field rather than a literal, so no value is stored; the
        /// compare field name is normalized so selection keys and equality checks line up.
        /// </summary>
        private QueryExpressionInfo CreateFieldOperandCondition(string sField, CompareFieldOperation nOperation, string sCompareField, QueryValueType nValueType)
        {
            var pCondition = CreateConditionExpression(sField, nOperation, null, null, null, nValueType);
            pCondition.RightOperandType = QueryRightOperandType.Field;
            pCondition.CompareField = NormalizeAdvancedFieldName(sCompareField);
            return pCondition;
        }

        /// <summary>
        /// Matches on field, operation and value only, ignoring context, and returns the first hit
        /// in the current advanced expression or null. The expression is wrapped in a QueryInfo for
        /// the current asset type so GetConditionExpressions can enumerate its leaves.
        /// </summary>
        private QueryExpressionInfo FindMatchingAdvancedCondition(QueryExpressionInfo pCondition)
        {
            if (pCondition == null || m_pAdvancedExpression == null) return null;

            var pQuery = new QueryInfo(m_pContext.AssetType)
            {
                DataSourceType = m_pContext.DataSourceType,
                QueryExpression = m_pAdvancedExpression
            };

            return pQuery.GetConditionExpressions().FirstOrDefault(p => AreSameConditionValue(p, pCondition));
        }

        /// <summary>
        /// Full equality: the context properties must match first, with layer and ID field compared
        /// case-insensitively and null treated as empty, and then the value comparison must also
        /// hold.
        /// </summary>
        private bool AreSameCondition(QueryExpressionInfo pLeft, QueryExpressionInfo pRight)
        {
            if (pLeft == null || pRight == null) return false;

            if (pLeft.DataSourceType != pRight.DataSourceType) return false;
            if (pLeft.FieldType != pRight.FieldType) return false;
            if (pLeft.ConditionTable != pRight.ConditionTable) return false;
            if (pLeft.DetailTableType != pRight.DetailTableType) return false;
            if (!string.Equals(pLeft.LayerName ?? "", pRight.LayerName ?? "", StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(pLeft.IDField ?? "", pRight.IDField ?? "", StringComparison.OrdinalIgnoreCase)) return false;

            return AreSameConditionValue(pLeft, pRight);
        }

        private bool AreSameConditionValue(QueryExpressionInfo pLeft, QueryExpressionInfo pRight)
        {
            if (pLeft == null || pRight == null) return false;

            if (!string.Equals(pLeft.Field, pRight.Field, StringComparison.OrdinalIgnoreCase)) return false;
            if (pLeft.Operation != pRight.Operation) return false;
            if (pLeft.RightOperandType != pRight.RightOperandType) return false;

            // When either side compares against a field, literal values are ignored and only the
            // normalized compare field names decide.
            if (QueryInfo.IsFieldOperand(pLeft) || QueryInfo.IsFieldOperand(pRight))
            {
                return string.Equals(
                    NormalizeAdvancedFieldName(pLeft.CompareField),
                    NormalizeAdvancedFieldName(pRight.CompareField),
                    StringComparison.OrdinalIgnoreCase);
            }

            // For Between the value lists are joined with commas, preferring Values over parsing
            // Value or CompareValue, so order matters: ["A","B"] gives "A,B" and does not equal
            // "B,A".
            if (pLeft.Operation == CompareFieldOperation.Between)
            {
                var sLeft = string.Join(",", pLeft.Values ?? QueryInfo.NormalizePortableValues(pLeft.Value ?? pLeft.CompareValue));
                var sRight = string.Join(",", pRight.Values ?? QueryInfo.NormalizePortableValues(pRight.Value ?? pRight.CompareValue));

                return string.Equals(sLeft, sRight, StringComparison.OrdinalIgnoreCase);
            }

            // Every other operation compares a single normalized value, taken from Value or else
            // CompareValue, case-insensitively.
            return string.Equals(
                QueryInfo.NormalizePortableValue(pLeft.Value ?? pLeft.CompareValue),
                QueryInfo.NormalizePortableValue(pRight.Value ?? pRight.CompareValue),
                StringComparison.OrdinalIgnoreCase);
        }

        private CriteriaOperator BuildCriteriaFromExpression(QueryExpressionInfo pExpression)
        {
            if (pExpression == null) return null;

            if (pExpression.IsCondition)
            {
                // Two values are kept: pValue is the raw value used by the LIKE cases, and
                // pCriteriaValue is the padded caption form used by the comparison and starts/ends
                // cases.
                var pValue = GetCriteriaValue(pExpression);
                var pCriteriaValue = pValue;
                if (QueryInfo.IsFieldOperand(pExpression))
                {
                    // A field operand is recorded as a selection, and both values become the
                    // padded caption of the compare field instead of a literal.
                    MarkAdvancedFieldOperandSelection(pExpression.Field, pExpression.CompareField);
                    pCriteriaValue = PadAdvancedValueCaption(pExpression.CompareField);
                    pValue = pCriteriaValue;
                }
                else if (IsEmptyAdvancedConditionValue(pExpression))
                {
                    // An empty condition yields a null operand rather than an empty string.
                    pCriteriaValue = null;
                    pValue = null;
                }
                else if (pCriteriaValue is string sCriteriaText)
                {
                    // Only text is padded; values parsed to numbers, booleans or dates pass
                    // through unchanged.
                    pCriteriaValue = PadAdvancedValueCaption(sCriteriaText);
                }

                switch (pExpression.Operation)
                {
                    case CompareFieldOperation.Equal:
                        return CreateBinaryCriteria(pExpression.Field, pCriteriaValue, BinaryOperatorType.Equal);

                    case CompareFieldOperation.NotEqual:
                        return CreateBinaryCriteria(pExpression.Field, pCriteriaValue, BinaryOperatorType.NotEqual);

                    case CompareFieldOperation.GreaterThan:
                        return CreateBinaryCriteria(pExpression.Field, pCriteriaValue, BinaryOperatorType.Greater);

                    case CompareFieldOperation.GreaterThanOrEqualTo:
                        return CreateBinaryCriteria(pExpression.Field, pCriteriaValue, BinaryOperatorType.GreaterOrEqual);

                    case CompareFieldOperation.LessThan:
                        return CreateBinaryCriteria(pExpression.Field, pCriteriaValue, BinaryOperatorType.Less);

                    case CompareFieldOperation.LessThanOrEqualTo:
                        return CreateBinaryCriteria(pExpression.Field, pCriteriaValue, BinaryOperatorType.LessOrEqual);

                    // Between is encoded as Contains over a comma-joined list, for example values
                    // "A" and "B" give Contains(Field, "A, B"); IsExactContainsFunction reads that
                    // comma back as Between.
                    case CompareFieldOperation.Between:
                        return new FunctionOperator(
                            FunctionOperatorType.Contains,
                            new OperandProperty(pExpression.Field),
                            new OperandValue(GetCriteriaMultiValueText(pExpression)));

                    // NotBetween is the same Contains wrapped in Not.
                    case CompareFieldOperation.NotBetween:
                        return new UnaryOperator(
                            UnaryOperatorType.Not,
                            new FunctionOperator(
                                FunctionOperatorType.Contains,
                                new OperandProperty(pExpression.Field),
                                new OperandValue(GetCriteriaMultiValueText(pExpression))));

                    case CompareFieldOperation.IsNone:
                        return BuildNullCriteriaFromExpression(pExpression, false);

                    case CompareFieldOperation.IsNotNone:
                        return BuildNullCriteriaFromExpression(pExpression, true);

                    // Like maps to StartsWith and EndsLike maps to EndsWith, both using the padded
                    // value.
                    case CompareFieldOperation.Like:
                        return new FunctionOperator(
                            FunctionOperatorType.StartsWith,
                            new OperandProperty(pExpression.Field),
                            new OperandValue(pCriteriaValue));

                    case CompareFieldOperation.EndsLike:
                        return new FunctionOperator(
                            FunctionOperatorType.EndsWith,
                            new OperandProperty(pExpression.Field),
                            new OperandValue(pCriteriaValue));

                    // ContainsLike and DoesNotLike keep the unpadded pValue with the Like
                    // operator, so any % wildcards in it reach MapLikeOperation unchanged on the
                    // way back.
                    case CompareFieldOperation.ContainsLike:
                        return new BinaryOperator(
                            new OperandProperty(pExpression.Field),
                            new OperandValue(pValue),
                            BinaryOperatorType.Like);

                    case CompareFieldOperation.DoesNotLike:
                        return new UnaryOperator(
                            UnaryOperatorType.Not,
                            new BinaryOperator(
                                new OperandProperty(pExpression.Field),
                                new OperandValue(pValue),
                                BinaryOperatorType.Like));

                    // Operations with no mapping return null, and the group builder below then
                    // drops them.
                    default:
                        return null;
                }
            }

            // Children that translate to null are dropped. An empty result gives null and a single
            // survivor is returned unwrapped. Otherwise the survivors form an Or group when
            // LogicalOperator is Or, and an And group in every other case.
            var pCriteriaItems = (pExpression.Children ?? new List<QueryExpressionInfo>())
                .Select(p => BuildCriteriaFromExpression(p))
                .Where(p => p != null)
                .ToArray();

            if (pCriteriaItems.Length < 1) return null;

            return pCriteriaItems.Length == 1
                ? pCriteriaItems[0]
                : new GroupOperator(pExpression.LogicalOperator == QueryLogicalOperator.Or ? GroupOperatorType.Or : GroupOperatorType.And, pCriteriaItems);
        }

        /// <summary>
        /// Text or untyped fields use IsNullOrEmpty so blank strings also count as none, and other
        /// types use IsNull; for IsNotNone the result is wrapped in Not.
        /// </summary>
        private CriteriaOperator BuildNullCriteriaFromExpression(QueryExpressionInfo pExpression, bool bNegate)
        {
            CriteriaOperator pNullCriteria = UsesBlankNullCriteria(pExpression)
                ? (CriteriaOperator)new FunctionOperator(
                    FunctionOperatorType.IsNullOrEmpty,
                    new OperandProperty(pExpression.Field))
                : new UnaryOperator(
                    UnaryOperatorType.IsNull,
                    new OperandProperty(pExpression.Field));

            return bNegate ? new UnaryOperator(UnaryOperatorType.Not, pNullCriteria) : pNullCriteria;
        }

        /// <summary>
        /// A value that is already a CriteriaOperator is used directly as the right operand;
        /// anything else goes through the constructor that takes a field name and a plain value.
        /// </summary>
        private CriteriaOperator CreateBinaryCriteria(string sField, object pValue, BinaryOperatorType nOperatorType)
        {
            if (pValue is CriteriaOperator pCriteriaValue)
                return new BinaryOperator(new OperandProperty(sField), pCriteriaValue, nOperatorType);

            return new BinaryOperator(sField, pValue, nOperatorType);
        }

        /// <summary>
        /// Only the six ordering and equality comparisons accept a field on the right; LIKE, null
        /// checks and the list operations do not.
        /// </summary>
        private bool CanUseFieldOperand(CompareFieldOperation nOperation)
        {
            switch (nOperation)
            {
                case CompareFieldOperation.Equal:
                case CompareFieldOperation.GreaterThan:
                case CompareFieldOperation.GreaterThanOrEqualTo:
                case CompareFieldOperation.LessThan:
                case CompareFieldOperation.LessThanOrEqualTo:
                case CompareFieldOperation.NotEqual:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Prepared display items are preferred; when there are none, each raw value is added with
        /// itself as display text.
        /// </summary>
        private void AddAdvancedValueItems(ListBoxItemCollection pItems, QueryValueCandidateResult pResult)
        {
            if (pItems == null || pResult == null) return;

            var bHasDisplayItems = pResult.DisplayItems != null && pResult.DisplayItems.Count > 0;
            if (bHasDisplayItems)
            {
                foreach (var pItem in pResult.DisplayItems)
                {
                    pItems.Add(pItem);
                }
            }
            else
            {
                foreach (var sValue in pResult.Values)
                {
                    pItems.Add(new QueryValueDisplayItem
                    {
                        RawValue = sValue,
                        DisplayText = sValue
                    });
                }
            }
        }

        /// <summary>
        /// Lists fields usable as the right operand. A key may be "prefix|field", and the text
        /// after the first '|' is taken, so "Layer|Width" gives "Width". Blank names, the empty
        /// placeholder, the left field itself and case-insensitive duplicates are skipped. The
        /// result is sorted ordinally, ignoring case.
        /// </summary>
        private List<string> GetAvailableAdvancedFieldOperands(string sLeftField)
        {
            var pCandidates = new List<string>();

            foreach (var sKey in m_pAdvancedColumnDataSources.Keys)
            {
                var nIndex = sKey.IndexOf('|');
                var sField = nIndex >= 0 ? sKey.Substring(nIndex + 1) : sKey;
                sField = NormalizeAdvancedFieldName(sField);

                if (string.IsNullOrWhiteSpace(sField)) continue;
                if (IsAdvancedEmptyField(sField)) continue;
                if (string.Equals(sField, sLeftField, StringComparison.OrdinalIgnoreCase)) continue;
                if (pCandidates.Any(p => string.Equals(p, sField, StringComparison.OrdinalIgnoreCase))) continue;

                pCandidates.Add(sField);
            }

            return pCandidates.OrderBy(p => p, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// A compare field is valid only if it is non-blank, is not the placeholder, differs from
        /// the left field after normalization, and appears among the current candidates.
        /// </summary>
        private bool IsAvailableAdvancedFieldOperand(string sLeftField, string sCompareField)
        {
            sCompareField = NormalizeAdvancedFieldName(sCompareField);
            if (string.IsNullOrWhiteSpace(sCompareField)) return false;
            if (IsAdvancedEmptyField(sCompareField)) return false;
            if (string.Equals(NormalizeAdvancedFieldName(sLeftField), sCompareField, StringComparison.OrdinalIgnoreCase)) return false;

            return GetAvailableAdvancedFieldOperands(sLeftField)
                .Any(p => string.Equals(p, sCompareField, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Marking, clearing and testing all build the same key, so a blank side on either field
        /// makes all three do nothing or return false.
        /// </summary>
        private void MarkAdvancedFieldOperandSelection(string sLeftField, string sCompareField)
        {
            var sKey = GetAdvancedFieldOperandSelectionKey(sLeftField, sCompareField);
            if (!string.IsNullOrEmpty(sKey)) m_pAdvancedFieldOperandSelections.Add(sKey);
        }

        private void ClearAdvancedFieldOperandSelection(string sLeftField, string sCompareValue)
        {
            var sKey = GetAdvancedFieldOperandSelectionKey(sLeftField, sCompareValue);
            if (!string.IsNullOrEmpty(sKey)) m_pAdvancedFieldOperandSelections.Remove(sKey);
        }

        private bool IsMarkedAdvancedFieldOperandSelection(string sLeftField, string sCompareField)
        {
            var sKey = GetAdvancedFieldOperandSelectionKey(sLeftField, sCompareField);
            return !string.IsNullOrEmpty(sKey) && m_pAdvancedFieldOperandSelections.Contains(sKey);
        }

        /// <summary>
        /// The key is the two normalized names joined by "=&gt;", for example "Length" and "Width"
        /// give "Length=&gt;Width" when normalization leaves them unchanged; it is null when either
        /// name is blank.
        /// </summary>
        private string GetAdvancedFieldOperandSelectionKey(string sLeftField, string sCompareField)
        {
            sLeftField = NormalizeAdvancedFieldName(sLeftField);
            sCompareField = NormalizeAdvancedFieldName(sCompareField);

            if (string.IsNullOrWhiteSpace(sLeftField) || string.IsNullOrWhiteSpace(sCompareField)) return null;

            return sLeftField + "=>" + sCompareField;
        }

        /// <summary>
        /// An Unknown declared type falls back to the field's looked-up type, and blank-null
        /// handling applies when the result is Text or is still Unknown.
        /// </summary>
        private bool UsesBlankNullCriteria(QueryExpressionInfo pExpression)
        {
            if (pExpression == null) return false;

            var nValueType = pExpression.ValueType == QueryValueType.Unknown ? GetValueType(pExpression.Field) : pExpression.ValueType;
            return nValueType == QueryValueType.Text || nValueType == QueryValueType.Unknown;
        }

        /// <summary>
        /// Values is preferred, otherwise Value is parsed into a list, and a null list becomes
        /// empty. Blank entries are dropped before joining with ", ", so ["A","","B"] gives "A, B".
        /// </summary>
        private string GetCriteriaMultiValueText(QueryExpressionInfo pExpression)
        {
            var pValues = pExpression.Values ?? QueryInfo.NormalizePortableValues(pExpression.Value) ?? new List<string>();
            pValues = pValues.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();

            return string.Join(", ", pValues);
        }

        private bool IsEmptyAdvancedConditionValue(QueryExpressionInfo pExpression)
        {
            // Field operands are real operands and are never treated as empty values.
            if (QueryInfo.IsFieldOperand(pExpression)) return false;

            // Empty means no CompareValue, an empty Value and no entries in Values; all three must
            // hold.
            return pExpression != null
                && pExpression.CompareValue == null
                && string.IsNullOrEmpty(pExpression.Value)
                && (pExpression.Values == null || pExpression.Values.Count < 1);
        }

        /// <summary>
        /// The text comes from Value, or else from the normalized CompareValue, and is parsed
        /// according to ValueType using the invariant culture. Numeric "3.5" becomes the double
        /// 3.5, while "3,5" fails to parse and stays a string. Booleans use bool.TryParse, so "1"
        /// stays text. Text and unknown types are returned as strings.
        /// </summary>
        private object GetCriteriaValue(QueryExpressionInfo pExpression)
        {
            var sValue = pExpression.Value ?? QueryInfo.NormalizePortableValue(pExpression.CompareValue);

            switch (pExpression.ValueType)
            {
                case QueryValueType.Numeric:
                    if (double.TryParse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var dValue)) return dValue;
                    break;

                case QueryValueType.Boolean:
                    if (bool.TryParse(sValue, out var bValue)) return bValue;
                    break;

                case QueryValueType.Date:
                case QueryValueType.Datetime:
                    if (DateTime.TryParse(sValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dtValue)) return dtValue;
                    break;
            }

            return sValue;
        }

        /// <summary>
        /// Only an OperandProperty yields a field name; any other operand, or null, gives null.
        /// </summary>
        private string GetOperandField(CriteriaOperator pOperand)
        {
            return (pOperand as OperandProperty)?.PropertyName;
        }

        /// <summary>
        /// String values from an OperandValue are trimmed. Other operand types are probed by
        /// reflection for an instance property named Value, including non-public ones; when that
        /// finds nothing usable, ToString is returned, or null for a null operand.
        /// </summary>
        private object GetOperandValue(CriteriaOperator pOperand)
        {
            if (pOperand is OperandValue pValue)
            {
                return pValue.Value is string sValue ? sValue.Trim() : pValue.Value;
            }

            var pValueProperty = pOperand?.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (pValueProperty != null)
            {
                var pRawValue = pValueProperty.GetValue(pOperand);
                if (pRawValue is string sRawValue) return sRawValue.Trim();
                if (pRawValue != null) return pRawValue;
            }

            return pOperand?.ToString();
        }

        /// <summary>
        /// Mirrors the ordering operators, because a &lt; b holds exactly when b &gt; a; for
        /// example Greater becomes Less. Equality, inequality and all other types are returned
        /// unchanged.
        /// </summary>
        private BinaryOperatorType ReverseBinaryOperator(BinaryOperatorType nOperatorType)
        {
            switch (nOperatorType)
            {
                case BinaryOperatorType.Greater:
                    return BinaryOperatorType.Less;

                case BinaryOperatorType.GreaterOrEqual:
                    return BinaryOperatorType.LessOrEqual;

                case BinaryOperatorType.Less:
                    return BinaryOperatorType.Greater;

                case BinaryOperatorType.LessOrEqual:
                    return BinaryOperatorType.GreaterOrEqual;
            }

            return nOperatorType;
        }

        /// <summary>
        /// Unmapped binary types return null so the caller can tell them apart; Like maps to
        /// ContainsLike, and MapLikeOperation refines it from the % placement.
        /// </summary>
        private CompareFieldOperation? MapBinaryOperator(BinaryOperatorType nOperatorType)
        {
            switch (nOperatorType)
            {
                case BinaryOperatorType.Equal:
                    return CompareFieldOperation.Equal;

                case BinaryOperatorType.NotEqual:
                    return CompareFieldOperation.NotEqual;

                case BinaryOperatorType.Greater:
                    return CompareFieldOperation.GreaterThan;

                case BinaryOperatorType.GreaterOrEqual:
                    return CompareFieldOperation.GreaterThanOrEqualTo;

                case BinaryOperatorType.Less:
                    return CompareFieldOperation.LessThan;

                case BinaryOperatorType.LessOrEqual:
                    return CompareFieldOperation.LessThanOrEqualTo;

                case BinaryOperatorType.Like:
                    return CompareFieldOperation.ContainsLike;
            }

            return null;
        }

        /// <summary>
        /// Contains is ambiguous: it becomes Between when IsExactContainsFunction says so, and
        /// ContainsLike otherwise; function types not listed also default to ContainsLike.
        /// </summary>
        private CompareFieldOperation MapFunctionOperator(FunctionOperatorType nOperatorType, string sValue, string sField)
        {
            switch (nOperatorType)
            {
                case FunctionOperatorType.Contains:
                    return IsExactContainsFunction(sField, sValue) ? CompareFieldOperation.Between : CompareFieldOperation.ContainsLike;

                case FunctionOperatorType.StartsWith:
                    return CompareFieldOperation.Like;

                case FunctionOperatorType.EndsWith:
                    return CompareFieldOperation.EndsLike;
            }

            return CompareFieldOperation.ContainsLike;
        }

        /// <summary>
        /// A comma in the value means a joined list, which is Between. Otherwise the current
        /// advanced editor node decides: it must be on the same normalized field, with a BeginsWith
        /// or EndsWith clause.
        /// </summary>
        private bool IsExactContainsFunction(string sField, string sValue)
        {
            if (!string.IsNullOrEmpty(sValue) && sValue.Contains(",")) return true;

            var pNode = GetAdvancedEditorNode();
            if (!string.Equals(NormalizeAdvancedFieldName(GetNodeField(pNode)), NormalizeAdvancedFieldName(sField), StringComparison.OrdinalIgnoreCase)) return false;

            var nClauseType = GetNodeClauseType(pNode);
            return nClauseType == ClauseType.BeginsWith || nClauseType == ClauseType.EndsWith;
        }

        /// <summary>
        /// Reads the node's Operation property by reflection; a missing property, an exception or a
        /// non-ClauseType value all give null.
        /// </summary>
        private ClauseType? GetNodeClauseType(Node pNode)
        {
            if (pNode == null) return null;

            var pProperty = pNode.GetType().GetProperty("Operation", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (pProperty == null) return null;

            try
            {
                var pValue = pProperty.GetValue(pNode);
                if (pValue is ClauseType pClauseType) return pClauseType;
            }
            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// The placement of % picks the operation: "%abc" gives EndsLike, "abc%" gives Like, and
        /// "%abc%", plain "abc" or an empty value give ContainsLike.
        /// </summary>
        private CompareFieldOperation MapLikeOperation(string sValue)
        {
            if (string.IsNullOrEmpty(sValue)) return CompareFieldOperation.ContainsLike;

            var bStarts = sValue.StartsWith("%", StringComparison.Ordinal);
            var bEnds = sValue.EndsWith("%", StringComparison.Ordinal);

            if (bStarts && !bEnds) return CompareFieldOperation.EndsLike;
            if (!bStarts && bEnds) return CompareFieldOperation.Like;
            return CompareFieldOperation.ContainsLike;
        }
    }
}
