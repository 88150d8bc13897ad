/*
 * Turns two kinds of filter input into the query editor's QueryExpressionInfo trees: SQL-like
 * text, read through a token cursor, and DevExpress CriteriaOperator trees, converted node by
 * node. The SQL path shares one cursor, m_nSqlTokenIndex over m_pSqlTokens; each Match/Read helper
 * advances it only when the current token fits, so parse order decides what is consumed. The
 * Criteria path dispatches on operator type and returns null for any node it cannot map, which
 * drops that node from its parent group. Helpers flatten same-operator groups and merge In/NotIn
 * conditions on one field into one value list. After re-parsing existing text, the restore methods
 * copy multi-value operations and field-to-field comparisons back from the previous expression
 * onto the matching new conditions.
 */
using DevExpress.Data.Filtering;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Forms;
using CyneTra.Core;
using CyneTra.Core.Info;



namespace CyneTra.AssetModule
{
    public partial class QueryEditorControl : UserControl, IMessageFilter
    {
        #region 复合高级条件

        /// <summary>
        /// 组合任意数量的高级条件节点，并按同一逻辑连接符拍平，避免多节点组合时出现逐级包裹括号。
        /// </summary>
        private QueryExpressionInfo CreateFlattenedSqlGroup(QueryLogicalOperator nLogicalOperator, params QueryExpressionInfo[] pExpressions)
        {
            List<QueryExpressionInfo> pChildren = new List<QueryExpressionInfo>();
            // A null argument array is treated as empty, and null entries are skipped, so callers
            // can pass optional nodes directly.
            foreach (QueryExpressionInfo pExpression in pExpressions ?? Array.Empty<QueryExpressionInfo>())
            {
                if (pExpression == null)
                {
                    continue;
                }

                // Only one level is lifted: the children of a same-operator group are spliced in,
                // with nulls removed. For example, combining A with And(B, C) under And yields
                // And(A, B, C) rather than And(A, (B AND C)).
                if (pExpression.IsGroup && pExpression.LogicalOperator == nLogicalOperator)
                {
                    pChildren.AddRange((pExpression.Children ?? new List<QueryExpressionInfo>())
                        .Where(p => p != null));
                }
                else
                {
                    pChildren.Add(pExpression);
                }
            }

            // A single surviving child is returned unwrapped; with no children at all a group with
            // an empty child list is still built.
            return pChildren.Count == 1
                ? pChildren[0]
                : QueryExpressionInfo.Group(nLogicalOperator, pChildren);
        }

        /// <summary>
        /// 将多个同字段的多值条件合并为一个逗号值列表；无法合并时返回 null。
        /// </summary>
        private QueryExpressionInfo TryMergeTextPatternList(
            QueryExpressionInfo pLeft,
            QueryExpressionInfo pRight,
            QueryLogicalOperator nLogicalOperator)
        {
            if (pLeft == null || pRight == null)
                return null;

            // Or merges In lists and And merges NotIn lists, so "a IN (x) OR a IN (y)" can become
            // one In; every operator value other than Or maps to NotIn.
            CompareFieldOperation nMergedOperation = nLogicalOperator == QueryLogicalOperator.Or
                ? CompareFieldOperation.In
                : CompareFieldOperation.NotIn;
            List<QueryExpressionInfo> pConditions = new List<QueryExpressionInfo>();
            // Both sides must be fully collectible, and at least two conditions are needed, or
            // there is nothing to merge and null is returned. Because of short-circuiting, the
            // right side is not walked when the left one fails.
            if (!CollectMergeableTextPatternConditions(pLeft, nLogicalOperator, nMergedOperation, pConditions) ||
                !CollectMergeableTextPatternConditions(pRight, nLogicalOperator, nMergedOperation, pConditions) ||
                pConditions.Count < 2)
            {
                return null;
            }

            // All conditions must name the same field, compared case-insensitively; the first
            // condition's spelling is kept for the result.
            string sField = pConditions[0].Field;
            if (pConditions.Any(p => !string.Equals(p.Field, sField, StringComparison.OrdinalIgnoreCase)))
                return null;

            // The first explicitly typed condition sets the value type; only when none is typed is
            // the type looked up from the field.
            QueryValueType nValueType = pConditions.FirstOrDefault(p => p.ValueType != QueryValueType.Unspecified)?.ValueType
                ?? GetValueType(sField);
            // Each condition contributes its Values list when non-empty, otherwise its normalized
            // Value or CompareValue; blank entries are dropped but duplicates are kept. Example:
            // In(a,[x,y]) OR In(a,[z]) gives In(a,[x,y,z]).
            List<string> pValues = pConditions.SelectMany(p => p.Values != null && p.Values.Count > 0
                    ? p.Values
                    : QueryInfo.NormalizePortableValues(p.Value ?? p.CompareValue))
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .ToList();
            if (pValues.Count < 1)
                return null;

            // The merged node carries its values only in the list, with no single compare value.
            return CreateConditionExpression(
                sField,
                nMergedOperation,
                null,
                null,
                pValues,
                nValueType);
        }

        /// <summary>
        /// 从高级条件表达式中只收集受支持比较运算符的简单条件；发现无法安全表达的子节点时整体放弃合并。
        /// </summary>
        private bool CollectMergeableTextPatternConditions(
            QueryExpressionInfo pExpression,
            QueryLogicalOperator nLogicalOperator,
            CompareFieldOperation nMergedOperation,
            List<QueryExpressionInfo> pConditions)
        {
            // Returning false anywhere makes TryMergeTextPatternList abandon the whole merge.
            if (pExpression == null)
                return false;

            if (pExpression.IsCondition)
            {
                // Only conditions already using the merged operation qualify; fields are checked
                // afterwards by the caller.
                if (pExpression.Operation != nMergedOperation)
                    return false;

                pConditions.Add(pExpression);
                return true;
            }

            // A nested group joined by a different operator aborts the merge, e.g. an And subgroup
            // inside an Or merge, since flattening it would change the logic.
            if (!pExpression.IsGroup || pExpression.LogicalOperator != nLogicalOperator)
                return false;

            // A group with a null or empty child list succeeds without adding any condition.
            foreach (QueryExpressionInfo pChild in pExpression.Children ?? new List<QueryExpressionInfo>())
            {
                if (!CollectMergeableTextPatternConditions(pChild, nLogicalOperator, nMergedOperation, pConditions))
                    return false;
            }

            return true;
        }

        #endregion
        #region 包含括号的 SQL 解析

        /// <summary>
        /// 解析括号表达式或原子条件；解析成功后立即交给上层处理 AND/OR，保证自定义分组优先级。
        /// </summary>
        private QueryExpressionInfo ParseSqlPrimaryExpression()
        {
            // A parenthesis restarts at the OR level, so nested groups of any depth keep the
            // precedence the user wrote.
            if (MatchSql(SqlTokenType.OpenParen))
            {
                QueryExpressionInfo pExpression = ParseSqlOrExpression();
                // A missing ")" fails the expression; tokens already read stay consumed.
                if (!MatchSql(SqlTokenType.CloseParen))
                    return null;

                return pExpression;
            }

            return ParseSqlConditionExpression();
        }

        /// <summary>
        /// 解析单个 SQL 条件：IS [NOT] NULL、[NOT] LIKE、[NOT] IN 以及普通比较运算符。
        /// </summary>
        private QueryExpressionInfo ParseSqlConditionExpression()
        {
            // Parsing is strictly field first, then operator, then value.
            string sField = ReadSqlField();
            if (string.IsNullOrWhiteSpace(sField))
                return null;

            // The value type is taken from the field before the operator is known, and every
            // branch below reuses it.
            QueryValueType nValueType = GetValueType(sField);
            // "IS" must be followed by an optional "NOT" and then "NULL"; anything else fails the
            // condition.
            if (MatchSqlWord("IS"))
            {
                bool bIsNot = MatchSqlWord("NOT");
                if (!MatchSqlWord("NULL"))
                    return null;

                return CreateConditionExpression(
                    sField,
                    bIsNot ? CompareFieldOperation.IsNotNull : CompareFieldOperation.IsNull,
                    null,
                    null,
                    null,
                    nValueType);
            }

            // NOT is consumed here so that both "NOT LIKE" and "NOT IN" can be recognised with the
            // same flag.
            bool bNot = MatchSqlWord("NOT");
            if (MatchSqlWord("LIKE"))
            {
                string sPattern = ReadSqlLiteral();
                // NOT LIKE always becomes NotLike; a positive LIKE picks StartWith, EndWith or
                // Like from where the % wildcards sit, e.g. 'abc%' gives StartWith.
                CompareFieldOperation nLikeOperation = bNot
                    ? CompareFieldOperation.NotLike
                    : MapSqlLikeOperation(sPattern);
                return CreateConditionExpression(sField, nLikeOperation, null, TrimSqlLikeWildcards(sPattern), null, nValueType);
            }

            if (MatchSqlWord("IN"))
            {
                List<string> pValues = ReadSqlValueList();
                // A malformed list or one holding only blanks fails the condition instead of
                // producing an empty IN.
                if (pValues == null || pValues.Count < 1)
                    return null;

                return CreateConditionExpression(
                    sField,
                    bNot ? CompareFieldOperation.NotIn : CompareFieldOperation.In,
                    null,
                    null,
                    pValues,
                    nValueType);
            }

            // Anything else must be a plain comparison operator token.
            SqlToken pOperatorToken = CurrentSqlToken();
            if (pOperatorToken.Type != SqlTokenType.Operator)
                return null;

            // The operator token is consumed before mapping, so an unsupported operator fails
            // after advancing the cursor.
            m_nSqlTokenIndex++;
            CompareFieldOperation? nOperation = MapSqlCompareOperator(pOperatorToken.Text);
            if (!nOperation.HasValue)
                return null;

            // The value token is peeked before ReadSqlLiteral consumes it, because only an
            // unquoted word may name another field.
            SqlToken pValueToken = CurrentSqlToken();
            string sValue = ReadSqlLiteral();
            // A bare word becomes a field-to-field comparison only when it is a known field for
            // this left side and the operator allows field operands; otherwise it is kept as a
            // literal value.
            if (pValueToken.Type == SqlTokenType.Word &&
                IsAvailableAdvancedFieldOperand(sField, sValue) &&
                CanUseFieldOperand(nOperation.Value))
            {
                return CreateFieldOperandCondition(sField, nOperation.Value, sValue, nValueType);
            }

            // For a literal, an unspecified field type is inferred from the value text instead.
            return CreateConditionExpression(
                sField,
                nOperation.Value,
                null,
                sValue,
                null,
                ResolveSqlValueType(nValueType, sValue));
        }

        #endregion
        #region SQL词法与值解析

        /// <summary>
        /// 解析 SQL 左侧字段名称，兼容方括号和双引号包裹的名称。
        /// </summary>
        private string ReadSqlField()
        {
            SqlToken pToken = CurrentSqlToken();
            // Quoted String tokens are accepted as well so that quoted field names parse; any
            // other token returns null without advancing.
            if (pToken.Type != SqlTokenType.Word && pToken.Type != SqlTokenType.String)
                return null;

            m_nSqlTokenIndex++;
            return NormalizeSqlFieldName(pToken.Text);
        }

        /// <summary>
        /// 读取一个 SQL 字面量（字符串、数字或无引号词素），忽略其前的 TIMESTAMP、DATE、TIME 关键字。
        /// </summary>
        private string ReadSqlLiteral()
        {
            // Type keywords are skipped by recursion, so "TIMESTAMP '...'" yields just the quoted
            // text.
            if (MatchSqlWord("TIMESTAMP") || MatchSqlWord("DATE") || MatchSqlWord("TIME"))
                return ReadSqlLiteral();

            SqlToken pToken = CurrentSqlToken();
            // When no literal token is present, "" is returned and nothing is consumed; callers
            // treat blank as missing.
            if (pToken.Type != SqlTokenType.Word &&
                pToken.Type != SqlTokenType.String &&
                pToken.Type != SqlTokenType.Number)
                return "";

            m_nSqlTokenIndex++;
            return pToken.Text;
        }

        /// <summary>
        /// 解析 SQL 括号中的值列表，用于迁移历史文本 IN 条件。
        /// </summary>
        private List<string> ReadSqlValueList()
        {
            if (!MatchSql(SqlTokenType.OpenParen))
                return null;

            List<string> pValues = new List<string>();
            // Each pass reads one literal and requires a comma to continue. For "('a', , 'b')":
            // 'a' is read, the comma consumed, the empty slot reads "" without consuming, the next
            // comma is consumed, then 'b' is read and the loop stops at ")".
            while (CurrentSqlToken().Type != SqlTokenType.End && CurrentSqlToken().Type != SqlTokenType.CloseParen)
            {
                pValues.Add(ReadSqlLiteral());
                if (!MatchSql(SqlTokenType.Comma))
                {
                    break;
                }
            }

            // Without a closing ")" the whole list is rejected; blanks such as the "" above are
            // filtered out, giving [a, b].
            return MatchSql(SqlTokenType.CloseParen)
                ? pValues.Where(p => !string.IsNullOrWhiteSpace(p)).ToList()
                : null;
        }

        /// <summary>
        /// 将 SQL 比较运算符映射为画布表达式运算符；无法安全映射时返回 null。
        /// </summary>
        private CompareFieldOperation? MapSqlCompareOperator(string sOperator)
        {
            // Matching is exact and ordinal, so any operator text not listed (for example "==")
            // returns null.
            switch (sOperator)
            {
                case "=": return CompareFieldOperation.Equal;
                case ">": return CompareFieldOperation.GreaterThan;
                case ">=": return CompareFieldOperation.EqualOrGreaterThan;
                case "<": return CompareFieldOperation.LessThan;
                case "<=": return CompareFieldOperation.EqualOrLessThan;
                case "<>":
                case "!=": return CompareFieldOperation.NotEqual;
                default: return null;
            }
        }

        /// <summary>
        /// 根据 SQL LIKE 通配符位置判断查询编辑器应生成开头、结尾还是模糊条件。
        /// </summary>
        private CompareFieldOperation MapSqlLikeOperation(string sValue)
        {
            // An empty pattern falls back to a plain Like.
            if (string.IsNullOrEmpty(sValue))
                return CompareFieldOperation.Like;

            bool bLeadingWildcard = sValue.StartsWith("%", StringComparison.Ordinal);
            bool bTrailingWildcard = sValue.EndsWith("%", StringComparison.Ordinal);
            // "%abc" gives EndWith and "abc%" gives StartWith; "%abc%" and a pattern with no "%"
            // both stay Like. Only "%" is examined, not "_".
            if (bLeadingWildcard && !bTrailingWildcard)
                return CompareFieldOperation.EndWith;
            if (!bLeadingWildcard && bTrailingWildcard)
                return CompareFieldOperation.StartWith;
            return CompareFieldOperation.Like;
        }

        /// <summary>
        /// 字段类型未指定时按值推断类型，否则沿用字段类型。
        /// </summary>
        private QueryValueType ResolveSqlValueType(QueryValueType nValueType, string sValue)
        {
            // A known field type always wins over what the value text looks like.
            return nValueType == QueryValueType.Unspecified
                ? QueryInfo.InferValueType(sValue)
                : nValueType;
        }

        /// <summary>
        /// 只移除字段两侧一层括号或引号，保留字段内部合法空格和符号。
        /// </summary>
        private string NormalizeSqlFieldName(string sField)
        {
            // Whitespace-only or null input returns "" rather than null.
            if (string.IsNullOrWhiteSpace(sField))
                return "";

            sField = sField.Trim();
            // Only one matching pair is removed: "[Asset Name]" becomes "Asset Name", while
            // "[[a]]" becomes "[a]".
            if ((sField.StartsWith("[", StringComparison.Ordinal) && sField.EndsWith("]", StringComparison.Ordinal)) ||
                (sField.StartsWith("\"", StringComparison.Ordinal) && sField.EndsWith("\"", StringComparison.Ordinal)))
            {
                sField = sField.Substring(1, sField.Length - 2);
            }

            return sField;
        }

        /// <summary>
        /// 仅在当前 SQL 词素与目标关键字完全匹配时消费，避免误吞字段名的后半部。
        /// </summary>
        private bool MatchSqlWord(string sWord)
        {
            SqlToken sToken = CurrentSqlToken();
            // The whole token must equal the keyword, ignoring case, so a field word such as
            // "ISACTIVE" is never read as "IS".
            if (sToken.Type != SqlTokenType.Word ||
                !string.Equals(sToken.Text, sWord, StringComparison.OrdinalIgnoreCase))
                return false;

            m_nSqlTokenIndex++;
            return true;
        }

        /// <summary>
        /// 仅在当前词素类型匹配时消费，避免错误跳过 SQL 语法结构。
        /// </summary>
        private bool MatchSql(SqlTokenType nType)
        {
            // On a mismatch the cursor stays put, so callers can try several alternatives in turn.
            if (CurrentSqlToken().Type != nType)
                return false;

            m_nSqlTokenIndex++;
            return true;
        }

        /// <summary>
        /// 返回当前 SQL 词素；到达末尾时返回伪结束词素以简化语法分支判断。
        /// </summary>
        private SqlToken CurrentSqlToken()
        {
            // Outside the token list a fresh End token is returned, so every parse step can read
            // the current token without bounds checks and repeated reads at the end keep seeing
            // End.
            return m_nSqlTokenIndex >= 0 && m_nSqlTokenIndex < m_pSqlTokens.Count
                ? m_pSqlTokens[m_nSqlTokenIndex]
                : new SqlToken { Type = SqlTokenType.End };
        }

        #endregion
        #region Criteria 自动定位
        /// <summary>
        /// Converts a Criteria tree recursively; a null or unsupported node yields null.
        /// </summary>
        private QueryExpressionInfo BuildExpressionFromCriteria(CriteriaOperator pCriteria)
        {
            if (pCriteria == null)
                return null;

            if (pCriteria is GroupOperator pGroup)
            {
                // Children that cannot be converted are dropped; no survivors gives null and one
                // survivor is returned without a group.
                var pChildren = pGroup.Operands.Select(p => BuildExpressionFromCriteria(p)).Where(p => p != null).ToList();
                if (pChildren.Count < 1)
                    return null;
                if (pChildren.Count == 1)
                    return pChildren[0];
                // Only GroupOperatorType.Or maps to Or; every other group type becomes And.
                return QueryExpressionInfo.Group(
                    pGroup.OperatorType == GroupOperatorType.Or ? QueryLogicalOperator.Or : QueryLogicalOperator.And,
                    pChildren);
            }

            if (pCriteria is BinaryOperator pBinary)
                return BuildExpressionFromBinaryOperator(pBinary);
            if (pCriteria is UnaryOperator pUnary)
                return BuildExpressionFromUnaryOperator(pUnary);
            if (pCriteria is InOperator pIn)
                return BuildExpressionFromInOperator(pIn);
            if (pCriteria is BetweenOperator pBetween)
                return BuildExpressionFromBetweenOperator(pBetween);
            if (pCriteria is FunctionOperator pFunction)
                return BuildExpressionFromFunctionOperator(pFunction);

            return null;
        }

        /// <summary>
        /// Maps a binary comparison to either a field-to-field condition or a field-to-value
        /// condition.
        /// </summary>
        private QueryExpressionInfo BuildExpressionFromBinaryOperator(BinaryOperator pBinary)
        {
            string sField = GetOperandField(pBinary.LeftOperand);
            string sCompareField = GetOperandField(pBinary.RightOperand);
            object pCompareObject = GetOperandValue(pBinary.RightOperand);
            BinaryOperatorType nOperatorType = pBinary.OperatorType;
            // An empty-field marker on the left rejects the comparison outright, before any swap
            // is tried.
            if (IsAdvancedEmptyField(sField))
                return null;
            // When the left side is not a field, such as "5 < Price", the sides are swapped and
            // the operator passed through ReverseBinaryOperator so the field ends up on the left.
            if (string.IsNullOrWhiteSpace(sField))
            {
                sField = GetOperandField(pBinary.RightOperand);
                sCompareField = GetOperandField(pBinary.LeftOperand);
                pCompareObject = GetOperandValue(pBinary.LeftOperand);
                nOperatorType = ReverseBinaryOperator(nOperatorType);
            }
            if (IsAdvancedEmptyField(sField))
                return null;

            // An operator with no editor equivalent drops the whole comparison.
            CompareFieldOperation? nOperation = MapBinaryOperator(nOperatorType);
            if (string.IsNullOrWhiteSpace(sField) || !nOperation.HasValue)
                return null;

            // The right side counts as a field if it is a field operand, if GetFieldOperandValue
            // recognises its value, or if its text is a marked field selection valid for this left
            // field.
            if (string.IsNullOrWhiteSpace(sCompareField))
                sCompareField = GetFieldOperandValue(pCompareObject);
            if (string.IsNullOrWhiteSpace(sCompareField) && pCompareObject != null)
            {
                string sMarked = NormalizeAdvancedFieldName(Convert.ToString(pCompareObject, CultureInfo.InvariantCulture));
                if (IsMarkedAdvancedFieldOperandSelection(sField, sMarked))
                    sCompareField = sMarked;
            }
            // Once the right side is a field, the condition is either a field operand or rejected;
            // it never falls back to a literal value.
            if (!string.IsNullOrWhiteSpace(sCompareField))
            {
                if (IsAdvancedEmptyField(sCompareField))
                    return null;
                if (!CanUseFieldOperand(nOperation.Value))
                    return null;
                return CreateFieldOperandCondition(sField, nOperation.Value, sCompareField, GetValueType(sField));
            }

            string sValue = GetCriteriaValueText(sField, pCompareObject);
            // For Like, the operation is re-chosen from the wildcard positions, and only then are
            // the wildcards trimmed from the stored value.
            if (nOperatorType == BinaryOperatorType.Like)
                nOperation = MapLikeOperation(sValue);

            QueryValueType nValueType = GetValueType(sField);
            if (nValueType == QueryValueType.Unspecified)
                nValueType = QueryInfo.InferValueType(sValue);

            return CreateConditionExpression(
                sField,
                nOperation.Value,
                null,
                nOperatorType == BinaryOperatorType.Like ? TrimSqlLikeWildcards(sValue) : sValue,
                null,
                nValueType);
        }

        /// <summary>
        /// Converts an IN list; blank values are dropped and a list with no values left yields
        /// null.
        /// </summary>
        private QueryExpressionInfo BuildExpressionFromInOperator(InOperator pIn)
        {
            string sField = GetOperandField(pIn.LeftOperand);
            if (IsAdvancedEmptyField(sField))
                return null;
            if (string.IsNullOrWhiteSpace(sField))
                return null;

            List<string> pValues = pIn.Operands
                .Select(p => GetCriteriaValueText(sField, GetOperandValue(p)))
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .ToList();
            if (pValues.Count < 1)
                return null;

            QueryValueType nValueType = GetValueType(sField);
            // With no declared field type, the type is inferred from all list values together.
            if (nValueType == QueryValueType.Unspecified)
                nValueType = QueryInfo.InferValueType(pValues);

            return CreateConditionExpression(sField, CompareFieldOperation.In, null, null, pValues, nValueType);
        }

        /// <summary>
        /// 将 Between 条件拆分为“大于等于起始值”与“小于等于结束值”两个条件的 AND 组合。
        /// </summary>
        private QueryExpressionInfo BuildExpressionFromBetweenOperator(BetweenOperator pBetween)
        {
            // Field checks match the other converters; the bounds are read as text and are not
            // checked for blanks.
            string sField = GetOperandField(pBetween.TestExpression);
            if (IsAdvancedEmptyField(sField))
                return null;
            if (string.IsNullOrWhiteSpace(sField))
                return null;

            QueryValueType nValueType = GetValueType(sField);
            string sStart = GetCriteriaValueText(sField, GetOperandValue(pBetween.BeginExpression));
            string sEnd = GetCriteriaValueText(sField, GetOperandValue(pBetween.EndExpression));
            QueryExpressionInfo[] pChildren =
            {
                CreateConditionExpression(sField, CompareFieldOperation.EqualOrGreaterThan, null, sStart, null, nValueType),
                CreateConditionExpression(sField, CompareFieldOperation.EqualOrLessThan, null, sEnd, null, nValueType)
            };
            // The two bounds form their own And group, e.g. Between(Price, 10, 20) becomes Price
            // >= 10 AND Price <= 20.
            return QueryExpressionInfo.Group(QueryLogicalOperator.And, pChildren);
        }

        private QueryExpressionInfo BuildExpressionFromFunctionOperator(FunctionOperator pFunction)
        {
            if (pFunction == null)
                return null;

            // IsNullOrEmpty maps to a plain IsNull on its first operand.
            if (pFunction.OperatorType == FunctionOperatorType.IsNullOrEmpty)
            {
                string sNullField = pFunction.Operands.Count > 0 ? GetOperandField(pFunction.Operands[0]) : null;
                if (IsAdvancedEmptyField(sNullField) || string.IsNullOrWhiteSpace(sNullField))
                    return null;
                return CreateConditionExpression(sNullField, CompareFieldOperation.IsNull, null, null, null, GetValueType(sNullField));
            }

            // Every other supported function needs at least a field and a value operand.
            if (pFunction.Operands.Count < 2)
                return null;

            string sFunctionName = pFunction.OperatorType.ToString();
            // A Custom function with three or more operands whose text contains " Like " is read
            // as the legacy like form, with the field in operand 1 and the value in operand 2.
            bool bLegacyLikeFunction = pFunction.OperatorType == FunctionOperatorType.Custom &&
                                       pFunction.Operands.Count >= 3 &&
                                       pFunction.ToString().IndexOf(" Like ", StringComparison.OrdinalIgnoreCase) >= 0;
            // The function type is accepted by substring match on its enum name, so any name
            // containing Contains, Like, StartsWith or EndsWith passes.
            if (sFunctionName.IndexOf("Contains", StringComparison.OrdinalIgnoreCase) < 0 &&
                sFunctionName.IndexOf("Like", StringComparison.OrdinalIgnoreCase) < 0 &&
                sFunctionName.IndexOf("StartsWith", StringComparison.OrdinalIgnoreCase) < 0 &&
                sFunctionName.IndexOf("EndsWith", StringComparison.OrdinalIgnoreCase) < 0 &&
                !bLegacyLikeFunction)
                return null;

            string sField = bLegacyLikeFunction
                ? GetOperandField(pFunction.Operands[1])
                : GetOperandField(pFunction.Operands[0]);
            object pOperand = bLegacyLikeFunction
                ? GetOperandValue(pFunction.Operands[2])
                : GetOperandValue(pFunction.Operands[1]);
            if (IsAdvancedEmptyField(sField))
                return null;
            if (string.IsNullOrWhiteSpace(sField))
                return null;

            string sValue = GetCriteriaValueText(sField, pOperand);
            CompareFieldOperation nOperation = bLegacyLikeFunction
                ? MapLikeOperation(sValue)
                : MapFunctionOperator(pFunction.OperatorType, sValue, sField);
            // If the mapping yields In, the value text is split into a value list instead of being
            // stored as one pattern.
            if (nOperation == CompareFieldOperation.In)
                return CreateConditionExpression(sField, nOperation, null, null, QueryInfo.NormalizePortableValues(sValue), GetValueType(sField));

            return CreateConditionExpression(
                sField,
                nOperation,
                null,
                TrimSqlLikeWildcards(sValue),
                null,
                GetValueType(sField));
        }

        /// <summary>
        /// 编辑既有文本表达式时，将解析为 LIKE/NOT LIKE 的条件恢复为原表达式中同字段同值条件的多值运算符。
        /// </summary>
        private void RestoreKnownMultiValueOperations(
            QueryExpressionInfo pExpression,
            QueryExpressionInfo pPreviousExpression)
        {
            // Both trees are needed, since operations are only copied from the previous expression
            // onto the new one.
            if (pExpression == null || pPreviousExpression == null)
                return;

            List<QueryExpressionInfo> pKnownConditions = GetExpressionConditions(pPreviousExpression)
                .Where(p => p.Operation == CompareFieldOperation.In || p.Operation == CompareFieldOperation.NotIn)
                .ToList();
            if (pKnownConditions.Count < 1)
                return;

            foreach (QueryExpressionInfo pCondition in GetExpressionConditions(pExpression))
            {
                // Only Like and NotLike conditions are candidates, and only when a previous
                // In/NotIn has the same field and, ignoring case, the same set of values.
                if (pCondition.Operation != CompareFieldOperation.Like &&
                    pCondition.Operation != CompareFieldOperation.NotLike)
                {
                    continue;
                }

                QueryExpressionInfo pKnownCondition = pKnownConditions.FirstOrDefault(p => IsSameFieldAndValue(pCondition, p));
                if (pKnownCondition == null)
                    continue;

                // The previous operation and values are written onto the condition objects
                // returned by GetExpressionConditions; the value list is copied so the two trees
                // do not share one list.
                pCondition.Operation = pKnownCondition.Operation;
                pCondition.Value = null;
                pCondition.Values = pKnownCondition.Values != null && pKnownCondition.Values.Count > 0
                    ? new List<string>(pKnownCondition.Values)
                    : QueryInfo.NormalizePortableValues(pKnownCondition.Value);
            }
        }

        /// <summary>
        /// 编辑旧版高级条件中的字段间比较时，按画布表达式文本定位原始字段侧，避免大小写或显示名差异导致入口丢失。
        /// </summary>
        private void RestoreKnownFieldOperands(QueryExpressionInfo pExpression, QueryExpressionInfo pPreviousExpression)
        {
            // Works like RestoreKnownMultiValueOperations, but restores field-to-field comparisons
            // instead of multi-value operations.
            if (pExpression == null || pPreviousExpression == null)
                return;

            List<QueryExpressionInfo> pKnownFieldOperands = GetExpressionConditions(pPreviousExpression)
                .Where(QueryInfo.IsFieldOperand)
                .ToList();
            if (pKnownFieldOperands.Count < 1)
                return;

            foreach (QueryExpressionInfo pCondition in GetExpressionConditions(pExpression))
            {
                // Conditions already holding a field operand are left as they are.
                if (QueryInfo.IsFieldOperand(pCondition))
                    continue;

                QueryExpressionInfo pKnownCondition = pKnownFieldOperands
                    .FirstOrDefault(p => IsSameFieldOperationAndValueText(pCondition, p));
                if (pKnownCondition == null)
                    continue;

                // The condition is switched to a field operand and every literal slot is cleared,
                // so only CompareField carries the right side.
                pCondition.RightOperandType = QueryRightOperandType.Field;
                pCondition.CompareField = pKnownCondition.CompareField;
                pCondition.CompareValue = null;
                pCondition.Value = null;
                pCondition.Values = null;
            }
        }

        /// <summary>
        /// 字段间比较的右侧名称可能显示显式别名，而历史表达式保存的是字段实际名称；统一规范化后再定位。
        /// </summary>
        private bool IsSameFieldOperationAndValueText(QueryExpressionInfo pCandidate, QueryExpressionInfo pPreviousFieldOperand)
        {
            // Field names and operations must match exactly as well, so "Price > Cost" never
            // restores onto "Price < Cost".
            if (pCandidate == null || pPreviousFieldOperand == null)
                return false;
            if (!string.Equals(NormalizeAdvancedFieldName(pCandidate.Field), NormalizeAdvancedFieldName(pPreviousFieldOperand.Field), StringComparison.OrdinalIgnoreCase))
                return false;
            if (pCandidate.Operation != pPreviousFieldOperand.Operation)
                return false;

            // The candidate's literal text is normalized like a field name before it is compared
            // with the earlier CompareField.
            string sCandidateField = QueryInfo.NormalizePortableValue(pCandidate.Value ?? pCandidate.CompareValue);
            return string.Equals(NormalizeAdvancedFieldName(sCandidateField), NormalizeAdvancedFieldName(pPreviousFieldOperand.CompareField), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 判断两个条件节点的字段、右侧类型以及值（或比较字段）是否等价。
        /// </summary>
        private bool IsSameFieldAndValue(QueryExpressionInfo pLeft, QueryExpressionInfo pRight)
        {
            // Differing right operand types (value versus field) never count as the same
            // condition.
            if (pLeft == null || pRight == null ||
                !string.Equals(NormalizeAdvancedFieldName(pLeft.Field), NormalizeAdvancedFieldName(pRight.Field), StringComparison.OrdinalIgnoreCase) ||
                pLeft.RightOperandType != pRight.RightOperandType)
            {
                return false;
            }
            // If either side is a field operand, only the compared field names matter.
            if (QueryInfo.IsFieldOperand(pLeft) || QueryInfo.IsFieldOperand(pRight))
            {
                return string.Equals(NormalizeAdvancedFieldName(pLeft.CompareField), NormalizeAdvancedFieldName(pRight.CompareField), StringComparison.OrdinalIgnoreCase);
            }

            // Values come from the Values list when present, otherwise from Value; equality
            // requires the same count and every left value found in the right, ignoring case and
            // order.
            List<string> pLeftValues = QueryInfo.NormalizePortableValues(pLeft.Values != null && pLeft.Values.Count > 0 ? pLeft.Values : pLeft.Value);
            List<string> pRightValues = QueryInfo.NormalizePortableValues(pRight.Values != null && pRight.Values.Count > 0 ? pRight.Values : pRight.Value);
            return pLeftValues.Count == pRightValues.Count &&
                !pLeftValues.Except(pRightValues, StringComparer.OrdinalIgnoreCase).Any();
        }

        /// <summary>
        /// Returns the conditions that AddExpressionConditions collects from the tree into a new
        /// list.
        /// </summary>
        private List<QueryExpressionInfo> GetExpressionConditions(QueryExpressionInfo pExpression)
        {
            List<QueryExpressionInfo> pConditions = new List<QueryExpressionInfo>();
            AddExpressionConditions(pExpression, pConditions);
            return pConditions;
        }
        #endregion

    }
}
