/*
 * Holds one saved query and evaluates it in memory against records, or renders it as display text
 * or as an ArcGIS-style where clause. The query is stored either as two legacy slots (field,
 * operator, value, joined by IsAnd) or as a QueryExpression tree of conditions and groups. The
 * evaluation and rendering entry points first call EnsurePortableValues, which builds the tree
 * from the slots when none exists and copies query-level context onto conditions. It also rewrites
 * values into unquoted, typed form and copies the first two conditions back into the slots.
 * Evaluation and rendering then walk the same filtered tree.
 */
using CyneTra.Core.Rehab;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Drawing;
using CyneTra.Core.Utl;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Evaluation and text calls write normalized values back into this object's properties, so
    /// reading those properties after a call can show different text than was assigned, for example
    /// "'A'" becoming "A".
    /// </summary>
    public class QueryInfo
    {
        /// <summary>
        /// Only AssetType is set here, so QueryExpression starts null and the legacy slots are what
        /// the first evaluation or rendering call turns into a tree.
        /// </summary>
        public QueryInfo(int nAssetType)
        {
            this.AssetType = nAssetType;
        }

        // query info
        public string Name { get; set; }
        public int AssetType { get; set; }
        public string Parent { get; set; }

        /// <summary>
        /// Selects the special-query and external-layer branches in GetQueryStatement,
        /// GetArcGISWhereClause and GetDisplayText, and is copied onto conditions that have no
        /// source of their own; only Inspection enables Date/Time typing of fields named "Date" or
        /// "Time".
        /// </summary>
        public DataSourceType DataSourceType { get; set; }
        /// <summary>
        /// Like ConditionTable and DetailTableType below, this is a query-level default that
        /// ApplyQueryContextToCondition copies into conditions whose own value has not been set.
        /// </summary>
        public int FieldType { get; set; }

        public bool ConditionTable { get; set; } = false;
        public bool ActiveOnly { get; set; } = false;
        /// <summary>
        /// Passed to the output-value lookups in node/link evaluation.
        /// </summary>
        public int TimeStep { get; set; }
        public string Comment { get; set; }
        public DetailTableType DetailTableType { get; set; } = DetailTableType.Conditions;

        /// <summary>
        /// Appended to the spatial description text and copied into conditions whose LayerName is
        /// blank.
        /// </summary>
        public string LayerName { get; set; } 
        public string IDField { get; set; } = "";

        /// <summary>
        /// First legacy slot; when QueryExpression is null and this is non-empty,
        /// EnsureExpressionFromLegacy turns the slot into a condition, and
        /// SyncLegacyFieldsFromExpression later overwrites it from the first flattened condition.
        /// </summary>
        public string Field1 { get; set; } 
        public CompareFieldOperation FieldOperation1 { get; set; }
        public string CompareField1 { get; set; }
        /// <summary>
        /// Holds the literal in ArcGIS form built by GetLegacyCompareValue, for example "'it''s'"
        /// or a timestamp literal, while Value1/Values1 hold the unquoted form used for evaluation.
        /// </summary>
        public object CompareValue1 { get; set; }
        public string Value1 { get; set; }
        /// <summary>
        /// Used instead of Value1 when the operation is Contains or DoesNotContain; the two are
        /// kept exclusive by EnsurePortableValue and the setters.
        /// </summary>
        public List<string> Values1 { get; set; }
        /// <summary>
        /// Chooses And versus Or for the group built from two legacy slots; after a sync it is
        /// false only when the root group uses Or.
        /// </summary>
        public bool IsAnd { get; set; }
        public string Field2 { get; set; }
        public CompareFieldOperation FieldOperation2 { get; set; }
        public string CompareField2 { get; set; }
        public object CompareValue2 { get; set; }
        public string Value2 { get; set; }
        public List<string> Values2 { get; set; }
        /// <summary>
        /// When non-null this tree takes precedence over the legacy slots, and the slots are
        /// rewritten from it on every normalization; the user-input setters null it so the slots
        /// take over again.
        /// </summary>
        public QueryExpressionInfo QueryExpression { get; set; }

        /// <summary>
        /// Together with DataSourceType.ExternalLayer this makes GetDisplayText show the spatial
        /// description instead of the attribute statement.
        /// </summary>
        public bool SpatialJoin { get; set; } = false;
        public SpatialRelType SpatialRelType { get; set; } = SpatialRelType.Interect;
        /// <summary>
        /// Printed in the WithinDistance description with the current culture's number format.
        /// </summary>
        public double SearchDistance { get; set; } = 100;

        /// <summary>
        /// Hidden from property grids and JSON, so it must be refilled at runtime before
        /// ContainsAsset can match anything.
        /// </summary>
        [Browsable(false), Newtonsoft.Json.JsonIgnore]
        public HashSet<string> AssetIDSet { get; set; }

        /// <summary>
        /// Field means the right side is another field named by CompareField1 instead of a literal
        /// value.
        /// </summary>
        public QueryRightOperandType RightOperandType1 { get; set; } = QueryRightOperandType.Value;
        /// <summary>
        /// Unknown means the type is inferred later from the value text, the record value's CLR
        /// type or the field name.
        /// </summary>
        public QueryValueType Value1Type { get; set; } = QueryValueType.Unknown;
        public QueryRightOperandType RightOperandType2 { get; set; } = QueryRightOperandType.Value;
        public QueryValueType Value2Type { get; set; } = QueryValueType.Unknown;
        public QueryEditorMode QueryMode { get; set; } = QueryEditorMode.Basic;

        /// <summary>
        /// When true the raw Expression string is returned as both the statement and the where
        /// clause; in-memory evaluation still uses the expression tree and ignores Expression.
        /// </summary>
        public bool UseExpression { get; set; } = false;
        public string Expression { get; set; } = ""; // where clause for external layers

        // special query
        public SpecialQuery SQType { get; set; } = SpecialQuery.HasSurvey;
        public string SQValueType { get; set; } = "";
        public double SQValue { get; set; }

        //-------------------------------------------------------------------------------------
        // External layer
        //-------------------------------------------------------------------------------------
        public bool ContainsAsset(string sAssetID)
        {
            // A null set means nothing has been loaded, which counts as no match instead of an
            // error.
            if (this.AssetIDSet == null)
                return false;

            return this.AssetIDSet.Contains(sAssetID);
        }

        /// <summary>
        /// Record-level entry for external-layer rows; the record may be an IDictionary&lt;string,
        /// object&gt; or any object with public properties.
        /// </summary>
        public bool QueryRecoard(Object p)
        {
            return InMemoryPredicateEvaluator(p);
        }

        /// <summary>
        /// Normalizes this query first (mutating it), then evaluates the executable tree; a query
        /// with no condition that names a field matches nothing rather than everything.
        /// </summary>
        public bool InMemoryPredicateEvaluator(object p)
        {
            this.EnsurePortableValues();

            QueryExpressionInfo pExpression = this.GetExecutableExpression();
            // Null when neither the tree nor the legacy slots contain a condition with a non-empty
            // field.
            if (pExpression == null)
                return false;

            return EvaluateExpression(p, pExpression);
        }

        //-------------------------------------------------------------------------------------
        // Node/Link
        //-------------------------------------------------------------------------------------
        public bool QueryRecoard(bool bIsWater, Object p, List<Dictionary<string, float>> pOutput, int nAssetType = 5, double[] pSummary = null)
        {
            return InMemoryPredicateEvaluator(bIsWater, p, pOutput, nAssetType, pSummary);
        }

        public bool InMemoryPredicateEvaluator(bool bIsWater, object p, List<Dictionary<string, float>> pOutput, int nAssetType = 5, double[] pSummary = null)
        {
            // Same normalization as the single-record variant, so the tree and slots are rewritten
            // before each evaluation.
            this.EnsurePortableValues();

            QueryExpressionInfo pExpression = this.GetExecutableExpression();
            if (pExpression == null)
                return false;

            return EvaluateExpression(bIsWater, p, pOutput, nAssetType, pSummary, pExpression);
        }

        /// <summary>
        /// Recursive evaluation: a condition leaf is compared, an Or group returns true at the
        /// first matching child, and a group with any other operator needs every child to match;
        /// for Or(false, true, X) the child X is never evaluated.
        /// </summary>
        private bool EvaluateExpression(object p, QueryExpressionInfo pExpression)
        {
            if (pExpression == null)
                return false;

            if (pExpression.IsCondition)
                return EvaluateCondition(p, pExpression);

            List<QueryExpressionInfo> pChildren = this.GetExpressionChildren(pExpression);
            // A group whose usable children were all filtered out evaluates to false, not to the
            // vacuous true an And would give.
            if (pChildren.Count < 1)
                return false;

            if (pExpression.LogicalOperator == QueryLogicalOperator.Or)
            {
                foreach (var pChild in pChildren)
                {
                    if (EvaluateExpression(p, pChild))
                        return true;
                }
                return false;
            }

            // Every operator other than Or, including And, takes this all-must-match path and
            // stops at the first failing child.
            foreach (var pChild in pChildren)
            {
                if (!EvaluateExpression(p, pChild))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same tree walk as the record-only overload, carrying the output rows and summary array
        /// down to each condition.
        /// </summary>
        private bool EvaluateExpression(bool bIsWater, object p, List<Dictionary<string, float>> pOutput, int nAssetType, double[] pSummary, QueryExpressionInfo pExpression)
        {
            if (pExpression == null)
                return false;

            if (pExpression.IsCondition)
                return EvaluateCondition(bIsWater, p, pOutput, nAssetType, pSummary, pExpression);

            List<QueryExpressionInfo> pChildren = this.GetExpressionChildren(pExpression);
            if (pChildren.Count < 1)
                return false;

            if (pExpression.LogicalOperator == QueryLogicalOperator.Or)
            {
                foreach (var pChild in pChildren)
                {
                    if (EvaluateExpression(bIsWater, p, pOutput, nAssetType, pSummary, pChild))
                        return true;
                }
                return false;
            }

            foreach (var pChild in pChildren)
            {
                if (!EvaluateExpression(bIsWater, p, pOutput, nAssetType, pSummary, pChild))
                    return false;
            }
            return true;
        }

        private bool EvaluateCondition(object p, QueryExpressionInfo pCondition)
        {
            // The right side is either another field of the same record or the condition's stored
            // literal, chosen in GetConditionCompareValue.
            return QueryField(p, pCondition.Operation, pCondition.Field, this.GetConditionCompareValue(p, pCondition), pCondition.ValueType);
        }

        /// <summary>
        /// The left field is looked up in priority order: an output field name reads pOutput, else
        /// a non-negative summary index reads pSummary, else the record property; a name known to
        /// both helpers therefore resolves to the output row.
        /// </summary>
        private bool EvaluateCondition(bool bIsWater, object p, List<Dictionary<string, float>> pOutput, int nAssetType, double[] pSummary, QueryExpressionInfo pCondition)
        {
            if (this.IsOutputField(pCondition.Field))
                return QueryField(pOutput, pCondition.Field, this.TimeStep, pCondition.Operation, this.GetConditionCompareValue(bIsWater, p, pOutput, nAssetType, pSummary, pCondition), pCondition.ValueType);

            // A negative index means the helper does not know the field as a summary column, so
            // the record itself is consulted.
            int nFldIndex = GetFldIndex(bIsWater, nAssetType, pCondition.Field);
            if (nFldIndex >= 0)
                return QueryField(pSummary, nFldIndex, pCondition.Operation, this.GetConditionCompareValue(bIsWater, p, pOutput, nAssetType, pSummary, pCondition), pCondition.ValueType);

            return QueryField(p, pCondition.Operation, pCondition.Field, this.GetConditionCompareValue(bIsWater, p, pOutput, nAssetType, pSummary, pCondition), pCondition.ValueType);
        }

        private bool IsOutputField(string sField)
        {
            return DigitalTwinQueryFieldHelper.IsOutputField(sField);
        }

        private int GetFldIndex(bool bIsWater, int nAssetType, string sField)
        {
            return DigitalTwinQueryFieldHelper.GetSummaryFieldIndex(bIsWater, nAssetType, sField);
        }

        //-------------------------------------------------------------------------------------
        // Condition
        //-------------------------------------------------------------------------------------
        private bool QueryField(Object p, CompareFieldOperation nCompareOperation, string sPropName, Object value, QueryValueType nValueType = QueryValueType.Unknown)
        {
            // A null record gives false for every operation, including IsNull.
            if (p == null)
                return false;

            object pValue = this.GetObjectFieldValue(p, sPropName);
            // Both sides are normalized for the Direction field so that "DS", "down" and
            // "Downstream" all compare equal, and the same holds for the upstream spellings.
            if (IsDirectionField(sPropName))
            {
                pValue = NormalizeDirectionValue(pValue);
                value = NormalizeDirectionValue(value);
            }

            return CompareValues(nCompareOperation, pValue, value, nValueType);
        }

        private bool IsDirectionField(string sPropName)
        {
            return string.Equals(sPropName, "Direction", StringComparison.OrdinalIgnoreCase);
        }

        private object NormalizeDirectionValue(object value)
        {
            // Lists, as produced for Contains and DoesNotContain, are normalized item by item into
            // a new list; anything else becomes a single string.
            IEnumerable<string> pValues = value as IEnumerable<string>;
            if (pValues != null)
                return pValues.Select(p => NormalizeDirectionText(p)).ToList();

            return NormalizeDirectionText(value);
        }

        /// <summary>
        /// Unquotes the value, then maps abbreviations case-insensitively; for example "'us'"
        /// becomes "us", its upper form "US" matches, and "Upstream" is returned. Unrecognized text
        /// is returned unquoted but with its original case.
        /// </summary>
        private string NormalizeDirectionText(object value)
        {
            string sValue = NormalizePortableValue(value);
            if (string.IsNullOrWhiteSpace(sValue))
                return sValue;

            switch (sValue.Trim().ToUpperInvariant())
            {
                case "D":
                case "DS":
                case "DOWN":
                case "DOWNSTREAM":
                    return "Downstream";
                case "U":
                case "US":
                case "UP":
                case "UPSTREAM":
                    return "Upstream";
            }

            return sValue;
        }

        private object GetConditionCompareValue(Object p, QueryExpressionInfo pCondition)
        {
            // Non-field operands resolve to the stored literal: a list for multi-value operations,
            // otherwise a single string.
            if (!QueryInfo.IsFieldOperand(pCondition))
                return this.GetEvaluationValue(pCondition);

            return GetObjectFieldValue(p, pCondition.CompareField);
        }

        private object GetConditionCompareValue(bool bIsWater, Object p, List<Dictionary<string, float>> pOutput, int nAssetType, double[] pSummary, QueryExpressionInfo pCondition)
        {
            // Field operands are resolved with the same priority as the left side: output row,
            // then summary array, then record property.
            if (!QueryInfo.IsFieldOperand(pCondition))
                return this.GetEvaluationValue(pCondition);

            if (IsOutputField(pCondition.CompareField))
                return GetOutputValue(pOutput, pCondition.CompareField, this.TimeStep);

            int nFldIndex = GetFldIndex(bIsWater, nAssetType, pCondition.CompareField);
            if (nFldIndex >= 0)
                return GetSummaryValue(pSummary, nFldIndex);

            return GetObjectFieldValue(p, pCondition.CompareField);
        }

        /// <summary>
        /// Reads a named value from a record: dictionaries are tried by key and then by a
        /// case-insensitive scan, other objects by reflection on public properties, exact case
        /// first and then ignoring case; a missing name gives null.
        /// </summary>
        private object GetObjectFieldValue(object p, string sPropName)
        {
            if (p == null || string.IsNullOrWhiteSpace(sPropName))
                return null;

            IDictionary<string, object> pDictionary = p as IDictionary<string, object>;
            if (pDictionary != null)
            {
                object value;
                // TryGetValue uses the dictionary's own comparer, so a case-insensitive dictionary
                // matches here without the scan below.
                if (pDictionary.TryGetValue(sPropName, out value))
                    return value;

                // The fallback scan returns the first case-insensitive match in the dictionary's
                // enumeration order.
                foreach (KeyValuePair<string, object> pPair in pDictionary)
                {
                    if (string.Equals(pPair.Key, sPropName, StringComparison.OrdinalIgnoreCase))
                        return pPair.Value;
                }

                return null;
            }

            // Only IDictionary<string, object> takes the dictionary branch; any other dictionary
            // type is searched for properties by reflection.
            PropertyInfo pInfo = p.GetType().GetProperty(sPropName);
            if (pInfo == null)
                pInfo = p.GetType().GetProperty(sPropName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

            return pInfo != null ? pInfo.GetValue(p, null) : null;
        }
        //-------------------------
        public bool QueryField(List<Dictionary<string, float>> pOutput, string sParameter, int nTimeStep, CompareFieldOperation nCompareOperation, Object value, QueryValueType nValueType = QueryValueType.Unknown)
        {
            double pValue = this.GetOutputValue(pOutput, sParameter, nTimeStep);
            return CompareValues(nCompareOperation, pValue, value, nValueType);
        }
        //-------------------------
        public bool QueryField(double[] pSummary, int nFldIndex, CompareFieldOperation nCompareOperation, Object value, QueryValueType nValueType = QueryValueType.Unknown)
        {
            double pValue = this.GetSummaryValue(pSummary, nFldIndex);
            return CompareValues(nCompareOperation, pValue, value, nValueType);
        }

        /// <summary>
        /// Returns 0 for a negative index, a null array or an index past the end; for a 3-element
        /// array, index 3 gives 0.
        /// </summary>
        private double GetSummaryValue(double[] pSummary, int nFldIndex)
        {
            if (nFldIndex < 0)
                return 0;

            if (pSummary == null || pSummary.Length <= nFldIndex)
                return 0;

            try
            {
                return pSummary[nFldIndex];
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the parameter from the first dictionary in the list only; a missing key throws
        /// KeyNotFoundException, which is caught and turned into 0.
        /// </summary>
        private double GetOutputValue(List<Dictionary<string, float>> pOutput, string sParameter, int nTimeStep)
        {
            if (pOutput == null || pOutput.Count < 1)
                return 0;

            try
            {
                return pOutput[0][sParameter];
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Dispatch order: null tests, then list membership, then type-specific comparison after
        /// resolving the type, and plain text comparison for anything left; any exception inside
        /// results in false.
        /// </summary>
        private bool CompareValues(CompareFieldOperation nCompareOperation, object pValue, Object value, QueryValueType nValueType = QueryValueType.Unknown)
        {
            try
            {
                // The null tests ignore the compare value and treat an empty string, and DBNull,
                // whose string form is empty, as null; a single space is not null.
                if (nCompareOperation == CompareFieldOperation.IsNull)
                    return this.IsNullQueryValue(pValue);

                if (nCompareOperation == CompareFieldOperation.IsNotNull)
                    return !this.IsNullQueryValue(pValue);

                // Contains means the record text equals one of the listed values, not substring
                // matching; with value "A,B, C" a record "c" matches because tokens are split on
                // commas, trimmed and compared ignoring case.
                if (nCompareOperation == CompareFieldOperation.Contains)
                    return ContainsAnyValue(value, Convert.ToString(pValue));

                if (nCompareOperation == CompareFieldOperation.DoesNotContain)
                    return !ContainsAnyValue(value, Convert.ToString(pValue));

                // The declared type wins; if it is Unknown, the record value's CLR type decides
                // before the compare value is looked at, so an int record against "abc" resolves
                // to Number and then fails to parse, giving false.
                QueryValueType nActualValueType = ResolveValueType(nValueType, value, pValue);
                if (nActualValueType == QueryValueType.DateTime || nActualValueType == QueryValueType.Date || nActualValueType == QueryValueType.Time)
                {
                    DateTime pRecordValue;
                    DateTime pCompareValue;

                    // When either side cannot be parsed the result is false for every operator,
                    // NotEqual included.
                    if (!TryConvertDateTime(pValue, out pRecordValue) || !TryConvertDateTime(value, out pCompareValue))
                        return false;

                    double dRecordValue;
                    double dCompareValue;
                    // Date compares only the calendar day, Time compares seconds since midnight
                    // (08:30:00 becomes 30600), and DateTime compares the full value, each as a
                    // double.
                    if (nActualValueType == QueryValueType.Date)
                    {
                        dRecordValue = StringHandling.ToDecimalDays(pRecordValue.Date);
                        dCompareValue = StringHandling.ToDecimalDays(pCompareValue.Date);
                    }
                    else if (nActualValueType == QueryValueType.Time)
                    {
                        dRecordValue = pRecordValue.TimeOfDay.TotalSeconds;
                        dCompareValue = pCompareValue.TimeOfDay.TotalSeconds;
                    }
                    else
                    {
                        dRecordValue = StringHandling.ToDecimalDays(pRecordValue);
                        dCompareValue = StringHandling.ToDecimalDays(pCompareValue);
                    }

                    // Text operators such as BeginsWith on a date-typed condition fall to the
                    // default and return false.
                    switch (nCompareOperation)
                    {
                        case CompareFieldOperation.Equal:
                            return dRecordValue == dCompareValue;
                        case CompareFieldOperation.Greater:
                            return dRecordValue > dCompareValue;
                        case CompareFieldOperation.GreaterEqual:
                            return dRecordValue >= dCompareValue;
                        case CompareFieldOperation.Less:
                            return dRecordValue < dCompareValue;
                        case CompareFieldOperation.LessEqual:
                            return dRecordValue <= dCompareValue;
                        case CompareFieldOperation.NotEqual:
                            return dRecordValue != dCompareValue;
                        default:
                            return false;
                    }
                }

                // Booleans support only Equal and NotEqual; ordering operators return false.
                if (nActualValueType == QueryValueType.Boolean)
                {
                    bool bRecordValue;
                    bool bCompareValue;
                    // TryConvertBoolean succeeds for every non-null value, so this guard only
                    // rejects nulls.
                    if (!TryConvertBoolean(pValue, out bRecordValue) || !TryConvertBoolean(value, out bCompareValue))
                        return false;

                    switch (nCompareOperation)
                    {
                        case CompareFieldOperation.Equal:
                            return bRecordValue == bCompareValue;
                        case CompareFieldOperation.NotEqual:
                            return bRecordValue != bCompareValue;
                        default:
                            return false;
                    }
                }

                // Both sides are parsed with the invariant culture and NumberStyles.Float, so
                // "1,5" does not parse and the comparison returns false.
                if (nActualValueType == QueryValueType.Number)
                {
                    double rRecordValue;
                    double rCompareValue;
                    if (!TryConvertDouble(pValue, out rRecordValue) || !TryConvertDouble(value, out rCompareValue))
                        return false;

                    switch (nCompareOperation)
                    {
                        case CompareFieldOperation.Equal:
                            return rRecordValue == rCompareValue;
                        case CompareFieldOperation.NotEqual:
                            return rRecordValue != rCompareValue;
                        case CompareFieldOperation.Greater:
                            return rRecordValue > rCompareValue;
                        case CompareFieldOperation.Less:
                            return rRecordValue < rCompareValue;
                        case CompareFieldOperation.GreaterEqual:
                            return rRecordValue >= rCompareValue;
                        case CompareFieldOperation.LessEqual:
                            return rRecordValue <= rCompareValue;
                        default:
                            return false;
                    }
                }

                // String, Unknown and any other type land here and are compared as unquoted text,
                // ignoring case.
                switch (nCompareOperation)
                {
                    case CompareFieldOperation.Equal:
                        // A null record equals a null or empty compare value; NotEqual below is
                        // the exact inverse of this case.
                        if (pValue == null)
                            return value == null || string.IsNullOrEmpty(value.ToString());
                        return string.Equals(NormalizePortableValue(pValue), NormalizePortableValue(value), StringComparison.OrdinalIgnoreCase);
                    case CompareFieldOperation.NotEqual:
                        if (pValue == null)
                            return value != null && !string.IsNullOrEmpty(value.ToString());
                        return !string.Equals(NormalizePortableValue(pValue), NormalizePortableValue(value), StringComparison.OrdinalIgnoreCase);
                    case CompareFieldOperation.Greater:
                        // Ordering is ordinal text ordering ignoring case, so "10" is less than
                        // "9" here.
                        return string.Compare(NormalizePortableValue(pValue), NormalizePortableValue(value), StringComparison.OrdinalIgnoreCase) > 0;
                    case CompareFieldOperation.Less:
                        return string.Compare(NormalizePortableValue(pValue), NormalizePortableValue(value), StringComparison.OrdinalIgnoreCase) < 0;
                    case CompareFieldOperation.GreaterEqual:
                        return string.Compare(NormalizePortableValue(pValue), NormalizePortableValue(value), StringComparison.OrdinalIgnoreCase) >= 0;
                    case CompareFieldOperation.LessEqual:
                        return string.Compare(NormalizePortableValue(pValue), NormalizePortableValue(value), StringComparison.OrdinalIgnoreCase) <= 0;
                    case CompareFieldOperation.Contains:
                        return ContainsAnyValue(value, Convert.ToString(pValue));
                    case CompareFieldOperation.DoesNotContain:
                        return !ContainsAnyValue(value, Convert.ToString(pValue));
                    case CompareFieldOperation.BeginsWith:
                        // The record text is used as is while the compare text is unquoted; an
                        // empty value on either side makes the pattern test false.
                        return this.CompareTextValue(pValue, value, (sRecordValue, sCompareValue) => sRecordValue.StartsWith(sCompareValue, StringComparison.OrdinalIgnoreCase));
                    case CompareFieldOperation.EndsWith:
                        return this.CompareTextValue(pValue, value, (sRecordValue, sCompareValue) => sRecordValue.EndsWith(sCompareValue, StringComparison.OrdinalIgnoreCase));
                    case CompareFieldOperation.ContainsText:
                        return this.CompareTextValue(pValue, value, (sRecordValue, sCompareValue) => sRecordValue.IndexOf(sCompareValue, StringComparison.OrdinalIgnoreCase) >= 0);
                    case CompareFieldOperation.DoesNotContainText:
                        // Because an empty record fails the inner test, DoesNotContainText returns
                        // true for empty or null records.
                        return !this.CompareTextValue(pValue, value, (sRecordValue, sCompareValue) => sRecordValue.IndexOf(sCompareValue, StringComparison.OrdinalIgnoreCase) >= 0);
                }
            }
            catch
            {
                return false;
            }

            // Reached by operators that none of the branches above handle.
            return false;
        }

        /// <summary>
        /// Decides whether a condition keeps its right side in Values (a list) or in Value (a
        /// single string).
        /// </summary>
        public static bool IsMultiValueOperation(CompareFieldOperation nOperation)
        {
            return nOperation == CompareFieldOperation.Contains || nOperation == CompareFieldOperation.DoesNotContain;
        }

        private bool IsNullQueryValue(object value)
        {
            return value == null || string.IsNullOrEmpty(Convert.ToString(value));
        }

        /// <summary>
        /// Shared wrapper for BeginsWith, EndsWith and the text-containment tests; the lambda
        /// receives non-empty strings only.
        /// </summary>
        private bool CompareTextValue(object pRecordValue, object pCompareValue, Func<string, string, bool> pCompare)
        {
            string sRecordValue = Convert.ToString(pRecordValue);
            string sCompareValue = NormalizePortableValue(pCompareValue);
            if (string.IsNullOrEmpty(sRecordValue) || string.IsNullOrEmpty(sCompareValue) || pCompare == null)
                return false;

            return pCompare(sRecordValue, sCompareValue);
        }

        /// <summary>
        /// Returns the root to evaluate or render, building it from the legacy slots if needed; it
        /// returns null when the root is a condition without a field or a group with no usable
        /// descendant.
        /// </summary>
        public QueryExpressionInfo GetExecutableExpression()
        {
            this.EnsureExpressionFromLegacy();

            if (this.QueryExpression == null)
                return null;

            if (this.QueryExpression.IsCondition && !string.IsNullOrEmpty(this.QueryExpression.Field))
                return this.QueryExpression;

            if (this.QueryExpression.IsGroup && this.GetExpressionChildren(this.QueryExpression).Count > 0)
                return this.QueryExpression;

            return null;
        }

        /// <summary>
        /// Runs only while QueryExpression is null; one filled slot becomes the root condition, and
        /// two become a group joined by IsAnd. A filled slot 2 with an empty slot 1 yields slot 2
        /// alone.
        /// </summary>
        private void EnsureExpressionFromLegacy()
        {
            // Once a tree exists the slots are never read again here, which is why the user-input
            // setters set QueryExpression to null before changing a slot.
            if (this.QueryExpression != null)
                return;

            List<QueryExpressionInfo> pConditions = new List<QueryExpressionInfo>();
            if (!string.IsNullOrEmpty(this.Field1))
                pConditions.Add(CreateConditionFromLegacy(true));
            if (!string.IsNullOrEmpty(this.Field2))
                pConditions.Add(CreateConditionFromLegacy(false));

            if (pConditions.Count == 1)
                this.QueryExpression = pConditions[0];
            else if (pConditions.Count > 1)
                this.QueryExpression = QueryExpressionInfo.Group(this.IsAnd ? QueryLogicalOperator.And : QueryLogicalOperator.Or, pConditions);
        }

        /// <summary>
        /// Builds a condition from slot 1 or slot 2, then sets the operand type and compare field
        /// and fills any missing context from this query.
        /// </summary>
        private QueryExpressionInfo CreateConditionFromLegacy(bool bFirstValue)
        {
            QueryExpressionInfo pCondition = QueryExpressionInfo.Condition(
                bFirstValue ? this.Field1 : this.Field2,
                bFirstValue ? this.FieldOperation1 : this.FieldOperation2,
                bFirstValue ? this.CompareValue1 : this.CompareValue2,
                bFirstValue ? this.Value1 : this.Value2,
                bFirstValue ? this.Values1 : this.Values2,
                bFirstValue ? this.Value1Type : this.Value2Type);
            pCondition.RightOperandType = bFirstValue ? this.RightOperandType1 : this.RightOperandType2;
            pCondition.CompareField = bFirstValue ? this.CompareField1 : this.CompareField2;
            this.ApplyQueryContextToCondition(pCondition);
            return pCondition;
        }

        /// <summary>
        /// Fills only the context values a condition lacks, so values set on the condition itself
        /// are kept; group nodes are left alone.
        /// </summary>
        public void ApplyQueryContextToCondition(QueryExpressionInfo pCondition)
        {
            if (pCondition == null || !pCondition.IsCondition)
                return;

            if (!pCondition.DataSourceType.HasValue)
                pCondition.DataSourceType = this.DataSourceType;
            if (!pCondition.FieldType.HasValue)
                pCondition.FieldType = this.FieldType;
            if (!pCondition.ConditionTable.HasValue)
                pCondition.ConditionTable = this.ConditionTable;
            if (!pCondition.DetailTableType.HasValue)
                pCondition.DetailTableType = this.DetailTableType;
            if (string.IsNullOrWhiteSpace(pCondition.LayerName))
                pCondition.LayerName = this.LayerName;
            if (string.IsNullOrWhiteSpace(pCondition.IDField))
                pCondition.IDField = this.IDField;
        }

        /// <summary>
        /// Walks every child, including empty ones that GetExpressionChildren would skip, and
        /// treats a null child list as empty.
        /// </summary>
        public void ApplyQueryContextToExpression(QueryExpressionInfo pExpression)
        {
            if (pExpression == null)
                return;

            if (pExpression.IsCondition)
            {
                this.ApplyQueryContextToCondition(pExpression);
                return;
            }

            foreach (QueryExpressionInfo pChild in pExpression.Children ?? new List<QueryExpressionInfo>())
            {
                this.ApplyQueryContextToExpression(pChild);
            }
        }

        /// <summary>
        /// Returns usable conditions in depth-first order; that order decides which conditions are
        /// written back to legacy slots 1 and 2.
        /// </summary>
        public List<QueryExpressionInfo> GetConditionExpressions()
        {
            List<QueryExpressionInfo> pConditions = new List<QueryExpressionInfo>();
            this.FlattenConditions(this.GetExecutableExpression(), pConditions);
            return pConditions;
        }

        private void FlattenConditions(QueryExpressionInfo pExpression, List<QueryExpressionInfo> pConditions)
        {
            if (pExpression == null || pConditions == null)
                return;

            if (pExpression.IsCondition)
            {
                if (!string.IsNullOrEmpty(pExpression.Field))
                    pConditions.Add(pExpression);
                return;
            }

            foreach (QueryExpressionInfo pChild in this.GetExpressionChildren(pExpression))
            {
                this.FlattenConditions(pChild, pConditions);
            }
        }

        /// <summary>
        /// Keeps non-null conditions that name a field and groups that recursively contain at least
        /// one such condition; for And(A, Or(empty), B) it returns [A, B]. Nested levels are
        /// filtered again on each call.
        /// </summary>
        private List<QueryExpressionInfo> GetExpressionChildren(QueryExpressionInfo pExpression)
        {
            if (pExpression == null || pExpression.Children == null)
                return new List<QueryExpressionInfo>();

            return pExpression.Children.Where(p => p != null && ((p.IsCondition && !string.IsNullOrEmpty(p.Field)) || (p.IsGroup && this.GetExpressionChildren(p).Count > 0))).ToList();
        }

        /// <summary>
        /// Writes the first two flattened conditions into slots 1 and 2 and clears any slot without
        /// a condition; conditions beyond the second, and the nesting of groups, are not
        /// represented in the slots.
        /// </summary>
        public void SyncLegacyFieldsFromExpression()
        {
            List<QueryExpressionInfo> pConditions = this.GetConditionExpressions();
            if (pConditions.Count > 0)
            {
                this.ApplyLegacyCondition(pConditions[0], true);
            }
            else
            {
                this.Field1 = null;
                this.RightOperandType1 = QueryRightOperandType.Value;
                this.CompareField1 = null;
                this.CompareValue1 = null;
                this.Value1 = null;
                this.Values1 = null;
                this.Value1Type = QueryValueType.Unknown;
            }

            if (pConditions.Count > 1)
            {
                this.ApplyLegacyCondition(pConditions[1], false);
                QueryExpressionInfo pRoot = this.GetExecutableExpression();
                // Only the root operator is recorded, so for Or(A, And(B, C)) the slots get A and
                // B with IsAnd false.
                this.IsAnd = pRoot == null || !pRoot.IsGroup || pRoot.LogicalOperator == QueryLogicalOperator.And;
            }
            else
            {
                this.Field2 = null;
                this.RightOperandType2 = QueryRightOperandType.Value;
                this.CompareField2 = null;
                this.CompareValue2 = null;
                this.Value2 = null;
                this.Values2 = null;
                this.Value2Type = QueryValueType.Unknown;
            }
        }

        /// <summary>
        /// Copies references, so the Values list becomes shared between the condition and the slot.
        /// </summary>
        private void ApplyLegacyCondition(QueryExpressionInfo pCondition, bool bFirstValue)
        {
            if (bFirstValue)
            {
                this.Field1 = pCondition.Field;
                this.FieldOperation1 = pCondition.Operation;
                this.RightOperandType1 = pCondition.RightOperandType;
                this.CompareField1 = pCondition.CompareField;
                this.CompareValue1 = pCondition.CompareValue;
                this.Value1 = pCondition.Value;
                this.Values1 = pCondition.Values;
                this.Value1Type = pCondition.ValueType;
            }
            else
            {
                this.Field2 = pCondition.Field;
                this.FieldOperation2 = pCondition.Operation;
                this.RightOperandType2 = pCondition.RightOperandType;
                this.CompareField2 = pCondition.CompareField;
                this.CompareValue2 = pCondition.CompareValue;
                this.Value2 = pCondition.Value;
                this.Values2 = pCondition.Values;
                this.Value2Type = pCondition.ValueType;
            }
        }

        /// <summary>
        /// Order matters: build the tree from the slots, push context, normalize every condition,
        /// then sync the slots last so they reflect the normalized values.
        /// </summary>
        public void EnsurePortableValues()
        {
            this.EnsureExpressionFromLegacy();
            this.ApplyQueryContextToExpression(this.QueryExpression);

            foreach (QueryExpressionInfo pCondition in this.GetConditionExpressions())
            {
                this.EnsurePortableValue(pCondition);
            }

            this.SyncLegacyFieldsFromExpression();
        }

        /// <summary>
        /// Field-to-field conditions lose any literal; otherwise the type is settled and
        /// Value/Values are rebuilt, preferring existing portable values over CompareValue.
        /// </summary>
        private void EnsurePortableValue(QueryExpressionInfo pCondition)
        {
            if (pCondition == null)
                return;

            ApplyQueryContextToCondition(pCondition);

            if (IsFieldOperand(pCondition))
            {
                pCondition.CompareValue = null;
                pCondition.Value = null;
                pCondition.Values = null;
                return;
            }

            CompareFieldOperation nOperation = pCondition.Operation;
            object pCompareValue = pCondition.CompareValue;
            string sValue = pCondition.Value;
            List<string> pValues = pCondition.Values;
            QueryValueType nValueType = pCondition.ValueType;
            // Only Inspection sources give a type here: a field named "Date" becomes Date and
            // "Time" becomes Time.
            QueryValueType nFieldValueType = GetFieldValueType(pCondition.DataSourceType, pCondition.Field);
            if (nValueType == QueryValueType.Unknown && nFieldValueType != QueryValueType.Unknown)
                nValueType = nFieldValueType;
            if (nValueType != QueryValueType.Unknown)
            {
                pCondition.ValueType = nValueType;
            }

            // Existing Value or Values take precedence; CompareValue is only a source when both
            // are empty.
            bool bHasPortableValue = !string.IsNullOrEmpty(sValue) || (pValues != null && pValues.Count > 0);
            if (bHasPortableValue)
            {
                bool bMultiValue = IsMultiValueOperation(nOperation);
                // Multi-value operations prefer the list and fall back to the single string, which
                // is then split on commas; for example Contains with Value "A, B" and no list ends
                // with Values ["A","B"].
                object pEffectiveValue = bMultiValue ? ((pValues != null && pValues.Count > 0) ? (object)pValues : (object)sValue) : sValue;
                if (nValueType == QueryValueType.Unknown)
                {
                    // With no declared or field type, the type is inferred from the text; Value
                    // "5" becomes Number.
                    nValueType = InferValueType(pEffectiveValue);
                    pCondition.ValueType = nValueType;
                }

                // An existing CompareValue is kept; only a missing one is rebuilt as an ArcGIS
                // literal, for example "5" for a Number.
                if (pCompareValue == null)
                {
                    pCondition.CompareValue = this.GetLegacyCompareValue(nOperation, pEffectiveValue, nValueType);
                }

                if (bMultiValue)
                {
                    pCondition.Value = null;
                    pCondition.Values = this.NormalizePortableValues(pEffectiveValue, pCondition.ValueType);
                }
                else
                {
                    if (!string.IsNullOrEmpty(pCondition.Value))
                        pCondition.Value = this.NormalizePortableValue(pCondition.Value, pCondition.ValueType);
                    pCondition.Values = null;
                }
                return;
            }

            // No value in any form means nothing to normalize, and the condition is left as it is.
            if (pCompareValue == null)
                return;

            if (IsMultiValueOperation(nOperation))
            {
                // Rebuilding from CompareValue: "'A','B'" is typed String because a token is
                // quoted, and becomes Values ["A","B"].
                QueryValueType nCompareValueType = (nValueType == QueryValueType.Unknown) ? this.InferCompareValuesType(pCompareValue) : nValueType;
                List<string> pNewValues = this.NormalizePortableValues((pValues != null && pValues.Count > 0) ? pValues : pCompareValue, nCompareValueType);
                pCondition.Value = null;
                pCondition.Values = pNewValues;
                pCondition.ValueType = nCompareValueType;
            }
            else
            {
                // A single CompareValue "'it''s'" is typed String because it is quoted, and
                // becomes Value "it's"; a "timestamp '...'" literal is typed DateTime and
                // unwrapped.
                QueryValueType nCompareValueType = (nValueType == QueryValueType.Unknown) ? this.InferCompareValueType(pCompareValue) : nValueType;
                string sNewValue = this.NormalizePortableValue(string.IsNullOrEmpty(sValue) ? pCompareValue : sValue, nCompareValueType);
                pCondition.Value = sNewValue;
                pCondition.Values = null;
                pCondition.ValueType = nCompareValueType;
            }
        }

        /// <summary>
        /// Sets slot 1 to a literal comparison and discards the current tree, including any
        /// conditions beyond the first two; Field1 should already hold the field because it is used
        /// to look up the type.
        /// </summary>
        public void SetValue1FromUserInput(CompareFieldOperation nOperation, object value, QueryValueType nValueType = QueryValueType.Unknown)
        {
            this.QueryExpression = null;
            this.FieldOperation1 = nOperation;
            this.RightOperandType1 = QueryRightOperandType.Value;
            this.CompareField1 = null;
            nValueType = this.ResolveFieldValueType(this.Field1, nValueType);
            if (IsMultiValueOperation(nOperation))
            {
                this.Value1 = null;
                // For multi-value operations the input is split into a list, and the type comes
                // from its first non-blank item when none was given.
                this.Values1 = this.NormalizePortableValues(value, nValueType);
                this.Value1Type = this.ResolveValueType(nValueType, this.Values1);
                this.CompareValue1 = GetLegacyCompareValue(nOperation, this.Values1, this.Value1Type);
            }
            else
            {
                // Date and Time types store canonical text ("yyyy-MM-dd" or "HH:mm:ss") when the
                // input parses, and the original text otherwise.
                this.Value1 = this.NormalizePortableValue(value, nValueType);
                this.Values1 = null;
                this.Value1Type = this.ResolveValueType(nValueType, this.Value1);
                this.CompareValue1 = GetLegacyCompareValue(nOperation, this.Value1, this.Value1Type);
            }
        }

        /// <summary>
        /// Slot 2 counterpart of SetValue1FromUserInput with the same rules.
        /// </summary>
        public void SetValue2FromUserInput(CompareFieldOperation nOperation, object value, QueryValueType nValueType = QueryValueType.Unknown)
        {
            this.QueryExpression = null;
            this.FieldOperation2 = nOperation;
            this.RightOperandType2 = QueryRightOperandType.Value;
            this.CompareField2 = null;
            nValueType = this.ResolveFieldValueType(this.Field2, nValueType);
            if (IsMultiValueOperation(nOperation))
            {
                this.Value2 = null;
                this.Values2 = this.NormalizePortableValues(value, nValueType);
                this.Value2Type = this.ResolveValueType(nValueType, this.Values2);
                this.CompareValue2 = GetLegacyCompareValue(nOperation, this.Values2, this.Value2Type);
            }
            else
            {
                this.Value2 = this.NormalizePortableValue(value, nValueType);
                this.Values2 = null;
                this.Value2Type = this.ResolveValueType(nValueType, this.Value2);
                this.CompareValue2 = GetLegacyCompareValue(nOperation, this.Value2, this.Value2Type);
            }
        }

        /// <summary>
        /// Switches slot 1 to comparing against another field; every literal is cleared, and the
        /// type comes from the argument or the name of Field1.
        /// </summary>
        public void SetCompareField1FromUserInput(CompareFieldOperation nOperation, string sCompareField, QueryValueType nValueType = QueryValueType.Unknown)
        {
            this.QueryExpression = null;
            this.FieldOperation1 = nOperation;
            this.RightOperandType1 = QueryRightOperandType.Field;
            this.CompareField1 = sCompareField;
            this.CompareValue1 = null;
            this.Value1 = null;
            this.Values1 = null;
            this.Value1Type = this.ResolveFieldValueType(this.Field1, nValueType);
        }

        /// <summary>
        /// Slot 2 counterpart of SetCompareField1FromUserInput.
        /// </summary>
        public void SetCompareField2FromUserInput(CompareFieldOperation nOperation, string sCompareField, QueryValueType nValueType = QueryValueType.Unknown)
        {
            this.QueryExpression = null;
            this.FieldOperation2 = nOperation;
            this.RightOperandType2 = QueryRightOperandType.Field;
            this.CompareField2 = sCompareField;
            this.CompareValue2 = null;
            this.Value2 = null;
            this.Values2 = null;
            this.Value2Type = this.ResolveFieldValueType(this.Field2, nValueType);
        }

        /// <summary>
        /// After normalization slot 1 mirrors the first flattened condition, so this returns that
        /// condition's right side rather than necessarily the slot that was originally assigned.
        /// </summary>
        public object GetEvaluationValue1()
        {
            this.EnsurePortableValues();
            return GetEvaluationValue(CreateConditionFromLegacy(true));
        }

        public object GetEvaluationValue2()
        {
            this.EnsurePortableValues();
            return GetEvaluationValue(CreateConditionFromLegacy(false));
        }

        /// <summary>
        /// Returns the compare field name for field operands, a list for multi-value operations
        /// (parsed from CompareValue when Values is empty), and otherwise Value or the unquoted
        /// CompareValue.
        /// </summary>
        public object GetEvaluationValue(QueryExpressionInfo pCondition)
        {
            if (pCondition == null)
                return null;

            if (QueryInfo.IsFieldOperand(pCondition))
                return pCondition.CompareField;

            if (IsMultiValueOperation(pCondition.Operation))
                return (pCondition.Values != null && pCondition.Values.Count > 0) ? pCondition.Values : NormalizePortableValues(pCondition.CompareValue);

            return pCondition.Value ?? NormalizePortableValue(pCondition.CompareValue);
        }

        /// <summary>
        /// Both conditions are needed: a Field operand type with a blank CompareField is treated as
        /// a literal comparison.
        /// </summary>
        public static bool IsFieldOperand(QueryExpressionInfo pCondition)
        {
            return pCondition != null &&
                pCondition.RightOperandType == QueryRightOperandType.Field &&
                !string.IsNullOrWhiteSpace(pCondition.CompareField);
        }

        /// <summary>
        /// Lists are joined with commas and no spaces; for a field operand this is the compare
        /// field name.
        /// </summary>
        public string GetValueText1()
        {
            object value = GetEvaluationValue1();
            IEnumerable<string> pValues = value as IEnumerable<string>;
            if (pValues != null)
                return string.Join(",", pValues);

            return value == null ? "" : value.ToString();
        }

        public string GetValueText2()
        {
            object value = GetEvaluationValue2();
            IEnumerable<string> pValues = value as IEnumerable<string>;
            if (pValues != null)
                return string.Join(",", pValues);

            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Multi-value results are unquoted and comma-joined, while single values become ArcGIS
        /// literals: "5" as Number stays 5, "it's" as String becomes 'it''s', and an empty value
        /// becomes an empty string.
        /// </summary>
        private object GetLegacyCompareValue(CompareFieldOperation nOperation, object value, QueryValueType nValueType)
        {
            if (IsMultiValueOperation(nOperation))
                return string.Join(",", NormalizePortableValues(value));

            string sValue = NormalizePortableValue(value);
            if (string.IsNullOrEmpty(sValue))
                return "";

            return FormatQueryLiteral(sValue, nValueType, QueryRenderTarget.ArcGIS);
        }

        /// <summary>
        /// Strips SQL wrapping from a value: trims it, extracts the quoted part of "timestamp
        /// '...'" or "date '...'", otherwise removes matching single or double quotes, then
        /// collapses doubled single quotes; "  'a''b' " becomes "a'b".
        /// </summary>
        public static string NormalizePortableValue(object value)
        {
            if (value == null)
                return null;

            string sValue = value.ToString();
            if (sValue == null)
                return null;

            sValue = sValue.Trim();
            if (sValue.StartsWith("timestamp ", StringComparison.OrdinalIgnoreCase) || sValue.StartsWith("date ", StringComparison.OrdinalIgnoreCase))
            {
                int nStart = sValue.IndexOf('\'');
                int nEnd = sValue.LastIndexOf('\'');
                if (nStart >= 0 && nEnd > nStart)
                    sValue = sValue.Substring(nStart + 1, nEnd - nStart - 1);
            }
            else if ((sValue.StartsWith("'") && sValue.EndsWith("'")) || (sValue.StartsWith("\"") && sValue.EndsWith("\"")))
            {
                // A lone quote character has length 1 and is returned unchanged.
                if (sValue.Length > 1)
                    sValue = sValue.Substring(1, sValue.Length - 2);
            }

            // The collapse also applies to unquoted text, so "a''b" becomes "a'b" either way.
            return sValue.Replace("''", "'");
        }

        /// <summary>
        /// Turns a list or a comma-separated string into unquoted items, dropping blank ones; "A,
        /// ,B" gives ["A","B"]. A string is not an IEnumerable&lt;string&gt;, so it takes the
        /// splitting path.
        /// </summary>
        public static List<string> NormalizePortableValues(object value)
        {
            List<string> pResults = new List<string>();
            if (value == null)
                return pResults;

            IEnumerable<string> pValues = value as IEnumerable<string>;
            if (pValues != null)
            {
                foreach (string sValue in pValues)
                {
                    string sPortableValue = NormalizePortableValue(sValue);
                    if (!string.IsNullOrEmpty(sPortableValue))
                        pResults.Add(sPortableValue);
                }
                return pResults;
            }

            foreach (string sToken in value.ToString().Split(','))
            {
                string sPortableValue = NormalizePortableValue(sToken);
                if (!string.IsNullOrEmpty(sPortableValue))
                    pResults.Add(sPortableValue);
            }
            return pResults;
        }

        /// <summary>
        /// Canonicalizes dates to "yyyy-MM-dd" and times to "HH:mm:ss" when they parse; unparseable
        /// text and every other type are returned unquoted but otherwise unchanged.
        /// </summary>
        private string NormalizePortableValue(object value, QueryValueType nValueType)
        {
            string sValue = NormalizePortableValue(value);
            if (string.IsNullOrWhiteSpace(sValue))
                return sValue;

            switch (nValueType)
            {
                case QueryValueType.Date:
                    DateTime pDate;
                    return TryConvertDateTime(sValue, out pDate) ? pDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : sValue;
                case QueryValueType.Time:
                    DateTime pTime;
                    return TryConvertDateTime(sValue, out pTime) ? pTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : sValue;
            }

            return sValue;
        }

        private List<string> NormalizePortableValues(object value, QueryValueType nValueType)
        {
            return NormalizePortableValues(value).Select(p => NormalizePortableValue(p, nValueType)).Where(p => !string.IsNullOrEmpty(p)).ToList();
        }

        /// <summary>
        /// Tries boolean, then invariant number, then invariant date-time parsing, else String;
        /// "true" is Boolean, "1e3" is Number and "12:30" is DateTime. Date and Time are never
        /// returned, and a list is typed by its first non-blank item.
        /// </summary>
        public static QueryValueType InferValueType(object value)
        {
            IEnumerable<string> pValues = value as IEnumerable<string>;
            if (pValues != null)
            {
                foreach (string sValue in pValues)
                {
                    if (!string.IsNullOrWhiteSpace(sValue))
                        return InferValueType(sValue);
                }
                return QueryValueType.Unknown;
            }

            string sPortableValue = NormalizePortableValue(value);
            if (string.IsNullOrWhiteSpace(sPortableValue))
                return QueryValueType.Unknown;

            bool bValue;
            if (bool.TryParse(sPortableValue, out bValue))
                return QueryValueType.Boolean;

            double dValue;
            if (double.TryParse(sPortableValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
                return QueryValueType.Number;

            DateTime pValue;
            if (DateTime.TryParse(sPortableValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out pValue))
                return QueryValueType.DateTime;

            return QueryValueType.String;
        }

        /// <summary>
        /// The raw text is checked before unquoting, so "'5'" is String while "5" is Number, and a
        /// timestamp literal is DateTime.
        /// </summary>
        private QueryValueType InferCompareValueType(object value)
        {
            string sValue = value == null ? "" : value.ToString();
            if (this.IsRawSqlLiteral(sValue))
                return QueryValueType.DateTime;
            if (this.IsQuotedValue(sValue))
                return QueryValueType.String;

            return InferValueType(value);
        }

        /// <summary>
        /// The first token that is quoted or a raw literal decides the type; with neither,
        /// inference runs on the unquoted list.
        /// </summary>
        private QueryValueType InferCompareValuesType(object value)
        {
            string sValue = value == null ? "" : value.ToString();
            if (!string.IsNullOrWhiteSpace(sValue))
            {
                foreach (string sToken in sValue.Split(','))
                {
                    if (this.IsQuotedValue(sToken))
                        return QueryValueType.String;
                    if (this.IsRawSqlLiteral(sToken))
                        return QueryValueType.DateTime;
                }
            }

            return InferValueType(NormalizePortableValues(value));
        }

        /// <summary>
        /// Priority is the declared type, then the CLR type of the record value, then inference
        /// from the compare value.
        /// </summary>
        private QueryValueType ResolveValueType(QueryValueType nValueType, object value, object pRecordValue = null)
        {
            if (nValueType != QueryValueType.Unknown)
                return nValueType;

            if (pRecordValue != null)
                return GetQueryValueType(pRecordValue.GetType());

            return InferValueType(value);
        }

        private QueryValueType ResolveFieldValueType(string sField, QueryValueType nValueType)
        {
            if (nValueType != QueryValueType.Unknown)
                return nValueType;

            QueryValueType nFieldValueType = GetFieldValueType(sField);
            return nFieldValueType == QueryValueType.Unknown ? nValueType : nFieldValueType;
        }

        private QueryValueType GetFieldValueType(string sField)
        {
            return GetFieldValueType(this.DataSourceType, sField);
        }

        /// <summary>
        /// A null source, any source other than Inspection, or a blank field name gives Unknown.
        /// </summary>
        private QueryValueType GetFieldValueType(DataSourceType? nDataSourceType, string sField)
        {
            if (nDataSourceType != DataSourceType.Inspection || string.IsNullOrWhiteSpace(sField))
                return QueryValueType.Unknown;

            if (string.Equals(sField, "Date", StringComparison.OrdinalIgnoreCase))
                return QueryValueType.Date;
            if (string.Equals(sField, "Time", StringComparison.OrdinalIgnoreCase))
                return QueryValueType.Time;

            return QueryValueType.Unknown;
        }

        /// <summary>
        /// Maps a CLR type, with Nullable unwrapped, to a query type; enums and unlisted types such
        /// as char or string compare as text.
        /// </summary>
        private static QueryValueType GetQueryValueType(Type pType)
        {
            if (pType == null)
                return QueryValueType.Unknown;

            pType = Nullable.GetUnderlyingType(pType) ?? pType;
            if (pType == typeof(DateTime))
                return QueryValueType.DateTime;
            if (pType == typeof(bool))
                return QueryValueType.Boolean;
            if (pType.IsEnum)
                return QueryValueType.String;
            if (pType == typeof(byte) || pType == typeof(sbyte) || pType == typeof(short) || pType == typeof(ushort) ||
                pType == typeof(int) || pType == typeof(uint) || pType == typeof(long) || pType == typeof(ulong) ||
                pType == typeof(float) || pType == typeof(double) || pType == typeof(decimal))
            {
                return QueryValueType.Number;
            }

            return QueryValueType.String;
        }

        /// <summary>
        /// DateTime values pass through directly; other values are unquoted and parsed with the
        /// invariant culture, leaving MinValue on failure.
        /// </summary>
        private bool TryConvertDateTime(object value, out DateTime dtValue)
        {
            dtValue = DateTime.MinValue;
            if (value == null)
                return false;

            if (value is DateTime)
            {
                dtValue = (DateTime)value;
                return true;
            }

            return DateTime.TryParse(NormalizePortableValue(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out dtValue);
        }

        /// <summary>
        /// The value always goes through its string form, so boxed numbers are re-parsed with the
        /// invariant culture.
        /// </summary>
        private bool TryConvertDouble(object value, out double rValue)
        {
            rValue = 0;
            if (value == null)
                return false;

            return double.TryParse(NormalizePortableValue(value), NumberStyles.Float, CultureInfo.InvariantCulture, out rValue);
        }

        /// <summary>
        /// "true"/"false" parse directly; anything else is handed to StringHandling.Str2Bool with
        /// default false and still reported as success.
        /// </summary>
        private bool TryConvertBoolean(object value, out bool bValue)
        {
            bValue = false;
            if (value == null)
                return false;

            string sValue = NormalizePortableValue(value);
            if (bool.TryParse(sValue, out bValue))
                return true;

            bValue = StringHandling.Str2Bool(sValue, false);
            return true;
        }

        /// <summary>
        /// Accepts either a list of values or a single comma-separated string and reports whether
        /// the record text equals any entry.
        /// </summary>
        private bool ContainsAnyValue(object value, string sRecordValue)
        {
            if (string.IsNullOrEmpty(sRecordValue) || value == null)
                return false;

            IEnumerable<string> pValues = value as IEnumerable<string>;
            if (pValues == null)
                return this.ContainsRecordValue(value.ToString(), sRecordValue);

            foreach (string sValue in pValues)
            {
                if (this.ContainsRecordValue(sValue, sRecordValue))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unquotes the record text and each comma token of the compare text, then tests for
        /// whole-value equality ignoring case; empty tokens are skipped.
        /// </summary>
        private bool ContainsRecordValue(string sCompareValue, string sRecordValue)
        {
            if (string.IsNullOrEmpty(sCompareValue) || string.IsNullOrEmpty(sRecordValue))
                return false;

            sRecordValue = NormalizePortableValue(sRecordValue);
            if (string.IsNullOrEmpty(sRecordValue))
                return false;

            string[] pTokens = sCompareValue.Split(',');
            foreach (string sToken in pTokens)
            {
                string sPortableToken = NormalizePortableValue(sToken);
                if (string.IsNullOrEmpty(sPortableToken))
                    continue;

                if (string.Equals(sRecordValue, sPortableToken, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Symbols shared by display text and where clauses; word operators carry their own spaces
        /// so "Name contains A" reads correctly, and an unmatched operator yields an empty string.
        /// </summary>
        private string GetOperationSymbol(CompareFieldOperation nOperation)
        {
            string sSymbol = "";
            switch (nOperation)
            {
                case CompareFieldOperation.Equal:
                    sSymbol = "=";
                    break;
                case CompareFieldOperation.Greater:
                    sSymbol = ">";
                    break;
                case CompareFieldOperation.GreaterEqual:
                    sSymbol = ">=";
                    break;
                case CompareFieldOperation.Less:
                    sSymbol = "<";
                    break;
                case CompareFieldOperation.LessEqual:
                    sSymbol = "<=";
                    break;
                case CompareFieldOperation.NotEqual:
                    sSymbol = "<>";
                    break;
                case CompareFieldOperation.Contains:
                    sSymbol = " contains ";
                    break;
                case CompareFieldOperation.DoesNotContain:
                    sSymbol = " does not contain ";
                    break;
                case CompareFieldOperation.IsNull:
                    sSymbol = " is null";
                    break;
                case CompareFieldOperation.IsNotNull:
                    sSymbol = " is not null";
                    break;
                case CompareFieldOperation.BeginsWith:
                    sSymbol = " begins with ";
                    break;
                case CompareFieldOperation.EndsWith:
                    sSymbol = " ends with ";
                    break;
                case CompareFieldOperation.ContainsText:
                    sSymbol = " contains the text ";
                    break;
                case CompareFieldOperation.DoesNotContainText:
                    sSymbol = " does not contain the text ";
                    break;
            }
            return sSymbol;
        }
        /// <summary>
        /// Doubles single quotes for embedding in a quoted SQL literal; null becomes an empty
        /// string.
        /// </summary>
        private string EscapeSqlString(string sValue)
        {
            if (sValue == null)
                return "";

            return sValue.Replace("'", "''");
        }

        /// <summary>
        /// Only single-quoted text of at least two characters after trimming counts; double-quoted
        /// text does not.
        /// </summary>
        private bool IsQuotedValue(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue))
                return false;

            sValue = sValue.Trim();
            return sValue.Length >= 2 && sValue.StartsWith("'") && sValue.EndsWith("'");
        }

        /// <summary>
        /// Case-insensitive prefix test that requires the space after "timestamp" or "date".
        /// </summary>
        private bool IsRawSqlLiteral(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue))
                return false;

            sValue = sValue.Trim().ToLowerInvariant();
            return sValue.StartsWith("timestamp ") || sValue.StartsWith("date ");
        }

        /// <summary>
        /// Formats a value for the chosen target. Parsable dates, times, numbers and booleans get
        /// typed forms; on ArcGIS a Date becomes a midnight timestamp. Otherwise already-quoted or
        /// timestamp text passes through on ArcGIS, and anything else is quoted and escaped there
        /// and left bare for display.
        /// </summary>
        private string FormatQueryLiteral(object value, QueryValueType nValueType, QueryRenderTarget nTarget)
        {
            string sValue = NormalizePortableValue(value);
            // An empty value renders as '' for both targets.
            if (string.IsNullOrEmpty(sValue))
                return "''";

            // An Unknown type is inferred from the text, so "5" renders unquoted as a number.
            QueryValueType nActualValueType = this.ResolveValueType(nValueType, sValue);
            switch (nActualValueType)
            {
                case QueryValueType.DateTime:
                    DateTime pDateTime;
                    if (this.TryConvertDateTime(sValue, out pDateTime))
                    {
                        string sDateTime = pDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        // For example a DateTime renders as timestamp 'yyyy-MM-dd HH:mm:ss' for
                        // ArcGIS and without the wrapper for display.
                        return nTarget == QueryRenderTarget.Display ? sDateTime : "timestamp '" + sDateTime + "'";
                    }
                    break;
                case QueryValueType.Date:
                    DateTime pDate;
                    if (this.TryConvertDateTime(sValue, out pDate))
                    {
                        string sDate = pDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        return nTarget == QueryRenderTarget.Display ? sDate : "timestamp '" + sDate + " 00:00:00'";
                    }
                    break;
                case QueryValueType.Time:
                    DateTime pTime;
                    if (this.TryConvertDateTime(sValue, out pTime))
                    {
                        string sTime = pTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                        return nTarget == QueryRenderTarget.Display ? sTime : "'" + sTime + "'";
                    }
                    break;
                case QueryValueType.Number:
                    double rValue;
                    if (this.TryConvertDouble(sValue, out rValue))
                        return rValue.ToString(CultureInfo.InvariantCulture);
                    break;
                case QueryValueType.Boolean:
                    bool bValue;
                    if (this.TryConvertBoolean(sValue, out bValue))
                        return bValue ? "true" : "false";
                    break;
            }

            if (nTarget == QueryRenderTarget.ArcGIS)
            {
                string sRawValue = value == null ? "" : value.ToString();
                // The raw value is checked, not the unquoted one, so "'x'" is returned exactly as
                // written.
                if (this.IsQuotedValue(sRawValue) || this.IsRawSqlLiteral(sRawValue))
                    return sRawValue;
            }

            // "it's" as String renders as 'it''s' for ArcGIS and as it's for display.
            return nTarget == QueryRenderTarget.Display ? sValue : "'" + this.EscapeSqlString(sValue) + "'";
        }

        /// <summary>
        /// Builds a clause from an already formatted value, turning Contains into an IN list
        /// through the string overload of GetInListValue.
        /// </summary>
        private string GetFieldQueryStatement(string sField, CompareFieldOperation nOperation, string sValue)
        {
            if (nOperation == CompareFieldOperation.Contains)
                return sField + " in (" + this.GetInListValue(sValue) + ")";

            return sField + this.GetOperationSymbol(nOperation) + sValue;
        }

        /// <summary>
        /// Renders one literal condition; an empty result tells RenderExpression to drop the
        /// clause. A null value drops every operator except the two null tests.
        /// </summary>
        private string GetRenderedQueryClause(string sField, CompareFieldOperation nOperation, object value, QueryValueType nValueType, QueryRenderTarget nTarget)
        {
            if (string.IsNullOrEmpty(sField))
                return "";

            if (nOperation == CompareFieldOperation.IsNull)
            {
                // Text and untyped fields also treat an empty string as null, giving "(Name IS
                // NULL OR Name = '')".
                if (nTarget == QueryRenderTarget.ArcGIS && this.UsesBlankNullCriteria(nValueType))
                    return "(" + sField + " IS NULL OR " + sField + " = '')";

                return sField + (nTarget == QueryRenderTarget.Display ? this.GetNullDisplayOperationSymbol(nOperation, nValueType) : " IS NULL");
            }
            if (nOperation == CompareFieldOperation.IsNotNull)
            {
                if (nTarget == QueryRenderTarget.ArcGIS && this.UsesBlankNullCriteria(nValueType))
                    return "(" + sField + " IS NOT NULL AND " + sField + " <> '')";

                return sField + (nTarget == QueryRenderTarget.Display ? this.GetNullDisplayOperationSymbol(nOperation, nValueType) : " IS NOT NULL");
            }
            if (value == null)
                return "";

            // Contains becomes "Field IN (...)" and DoesNotContain becomes "Field NOT IN (...)"
            // with each item formatted by type; display text lists the bare values instead.
            if (nOperation == CompareFieldOperation.Contains)
            {
                List<string> pValues = NormalizePortableValues(value);
                if (pValues.Count < 1)
                    return "";

                if (nTarget == QueryRenderTarget.Display)
                    return sField + this.GetOperationSymbol(nOperation) + string.Join(",", pValues);

                return sField + " IN (" + this.GetInListValue(pValues, nValueType, nTarget) + ")";
            }

            if (nOperation == CompareFieldOperation.DoesNotContain)
            {
                List<string> pValues = NormalizePortableValues(value);
                if (pValues.Count < 1)
                    return "";

                if (nTarget == QueryRenderTarget.Display)
                    return sField + this.GetOperationSymbol(nOperation) + string.Join(",", pValues);

                return sField + " NOT IN (" + this.GetInListValue(pValues, nValueType, nTarget) + ")";
            }

            if (this.IsTextPatternOperation(nOperation))
            {
                string sValue = NormalizePortableValue(value);
                if (string.IsNullOrEmpty(sValue))
                    return "";

                if (nTarget == QueryRenderTarget.Display)
                    return sField + this.GetOperationSymbol(nOperation) + sValue;

                // Pattern operators become LIKE or NOT LIKE with wildcards added before escaping;
                // BeginsWith "ab" renders as " LIKE 'ab%'".
                return sField + this.GetTextPatternSqlOperator(nOperation) + "'" + this.EscapeSqlString(this.GetTextPatternValue(nOperation, sValue)) + "'";
            }

            return sField + this.GetOperationSymbol(nOperation) + this.FormatQueryLiteral(value, nValueType, nTarget);
        }

        /// <summary>
        /// Field-to-field conditions render as "Field&lt;op&gt;OtherField" with no quoting, and
        /// only for the six comparison operators; other operators render nothing.
        /// </summary>
        private string GetRenderedQueryClause(QueryExpressionInfo pCondition, QueryRenderTarget nTarget)
        {
            if (pCondition == null)
                return "";

            if (QueryInfo.IsFieldOperand(pCondition))
            {
                if (string.IsNullOrWhiteSpace(pCondition.Field) || string.IsNullOrWhiteSpace(pCondition.CompareField))
                    return "";
                if (!this.CanCompareWithField(pCondition.Operation))
                    return "";

                return pCondition.Field + this.GetOperationSymbol(pCondition.Operation) + pCondition.CompareField;
            }

            return this.GetRenderedQueryClause(pCondition.Field, pCondition.Operation, this.GetEvaluationValue(pCondition), pCondition.ValueType, nTarget);
        }

        private bool CanCompareWithField(CompareFieldOperation nOperation)
        {
            switch (nOperation)
            {
                case CompareFieldOperation.Equal:
                case CompareFieldOperation.Greater:
                case CompareFieldOperation.GreaterEqual:
                case CompareFieldOperation.Less:
                case CompareFieldOperation.LessEqual:
                case CompareFieldOperation.NotEqual:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Display wording matches the ArcGIS rule above: text and untyped fields read "is blank"
        /// and "is not blank".
        /// </summary>
        private string GetNullDisplayOperationSymbol(CompareFieldOperation nOperation, QueryValueType nValueType)
        {
            bool bUsesBlankNullCriteria = this.UsesBlankNullCriteria(nValueType);
            if (nOperation == CompareFieldOperation.IsNull)
                return bUsesBlankNullCriteria ? " is blank" : " is null";
            if (nOperation == CompareFieldOperation.IsNotNull)
                return bUsesBlankNullCriteria ? " is not blank" : " is not null";

            return this.GetOperationSymbol(nOperation);
        }

        /// <summary>
        /// Unknown is grouped with String, so conditions without a resolved type also use the
        /// blank-or-null form.
        /// </summary>
        private bool UsesBlankNullCriteria(QueryValueType nValueType)
        {
            return nValueType == QueryValueType.String || nValueType == QueryValueType.Unknown;
        }

        private bool IsTextPatternOperation(CompareFieldOperation nOperation)
        {
            return nOperation == CompareFieldOperation.BeginsWith ||
                nOperation == CompareFieldOperation.EndsWith ||
                nOperation == CompareFieldOperation.ContainsText ||
                nOperation == CompareFieldOperation.DoesNotContainText;
        }

        private string GetTextPatternSqlOperator(CompareFieldOperation nOperation)
        {
            return nOperation == CompareFieldOperation.DoesNotContainText ? " NOT LIKE " : " LIKE ";
        }

        /// <summary>
        /// Adds SQL wildcards: BeginsWith appends %, EndsWith prepends it, and both containment
        /// forms wrap the value.
        /// </summary>
        private string GetTextPatternValue(CompareFieldOperation nOperation, string sValue)
        {
            switch (nOperation)
            {
                case CompareFieldOperation.BeginsWith:
                    return sValue + "%";
                case CompareFieldOperation.EndsWith:
                    return "%" + sValue;
                case CompareFieldOperation.ContainsText:
                case CompareFieldOperation.DoesNotContainText:
                    return "%" + sValue + "%";
            }

            return sValue;
        }

        /// <summary>
        /// Strips one pair of surrounding parentheses, then quotes each unquoted comma token and
        /// skips blank tokens; "(a, 'b')" becomes "'a','b'".
        /// </summary>
        private string GetInListValue(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return "''";

            string sInner = sValue.Trim();
            if (sInner.StartsWith("(") && sInner.EndsWith(")") && sInner.Length > 1)
                sInner = sInner.Substring(1, sInner.Length - 2).Trim();

            List<string> pItems = new List<string>();
            string[] pTokens = sInner.Split(',');
            foreach (string sToken in pTokens)
            {
                string sItem = sToken.Trim();
                if (string.IsNullOrEmpty(sItem))
                    continue;

                if (!(sItem.StartsWith("'") && sItem.EndsWith("'")) &&
                    !(sItem.StartsWith("\"") && sItem.EndsWith("\"")))
                {
                    sItem = "'" + sItem.Replace("'", "''") + "'";
                }

                pItems.Add(sItem);
            }

            if (pItems.Count == 0)
                return "''";

            return string.Join(",", pItems);
        }

        /// <summary>
        /// Each item goes through FormatQueryLiteral, so Number items stay bare: ["1","2"] renders
        /// as 1,2.
        /// </summary>
        private string GetInListValue(IEnumerable<string> pValues, QueryValueType nValueType, QueryRenderTarget nTarget)
        {
            if (pValues == null)
                return "''";

            List<string> pItems = pValues.Select(p => this.FormatQueryLiteral(p, nValueType, nTarget)).Where(p => !string.IsNullOrEmpty(p)).ToList();
            return pItems.Count == 0 ? "''" : string.Join(",", pItems);
        }

        /// <summary>
        /// Produces a human-readable sentence for a special query; bIsUSUnit matters only for the
        /// per-100 rehab count, and an unmatched type gives an empty string.
        /// </summary>
        public static string GetSpecialQueryStatement(SpecialQuery nType, string sType, string sValue, bool bIsUSUnit = true)
        {
            string sText = "";
            switch (nType)
            {
                case SpecialQuery.HasSurvey:
                    sText = "Has CCTV/Manhole survey";
                    break;
                case SpecialQuery.PercentSurvey:
                    sText = "Survey length >= " + sValue + " % of total length";
                    break;
                case SpecialQuery.DefectCount:
                    sText = "Number of defect " + sType + " >= " + sValue;
                    break;
                case SpecialQuery.PercentDefect:
                    sText = "Length of defect " + sType + " >= " + sValue + " % of total length";
                    break;
                case SpecialQuery.PercentRehab:
                    sText = "Length of rehab " + sType + " >= " + sValue + " % of total length";
                    break;
                case SpecialQuery.RehabCount100:
                    sText = "Number of rehab " + sType + " >= " + sValue + " per 100 " + (bIsUSUnit ? "ft" : "m");
                    break;
                case SpecialQuery.RehabCount:
                    sText = "Number of rehab " + sType + " >= " + sValue;
                    break;
                case SpecialQuery.PercentRehabCost:
                    sText = "Cost of rehab " + sType + " >= " + sValue + " % of replacement";
                    break;
                case SpecialQuery.PercentagePointRepairPlusFullLining:
                    sText = "Cost of Point Repair + Full Lining >= " + sValue + " % of replacement";
                    break;
                case SpecialQuery.PercentageLining:
                    sText = "Cost of Lining >= " + sValue + " % of Full Lining";
                    break;
                case SpecialQuery.ComponentDefectCount:
                    sText = "Manhole defects in component " + sType + " >= " + sValue;
                    break;
                case SpecialQuery.ComponentRehabCount:
                    sText = "Manhole rehabs in component " + sType + " >= " + sValue;
                    break;
            }

            return sText;
        }

        /// <summary>
        /// Describes the spatial relation, appending LayerName when it is set; an unmatched
        /// relation gives an empty string.
        /// </summary>
        private string GetSpatialText()
        {
            string sText = "";
            switch (this.SpatialRelType)
            {
                case SpatialRelType.Interect:
                    if (string.IsNullOrEmpty(this.LayerName))
                        sText = "Intersect";
                    else
                        sText = "Intersect with " + this.LayerName;
                    break;
                case SpatialRelType.WithinDistance:
                    if (string.IsNullOrEmpty(this.LayerName))
                        sText = "Within " + this.SearchDistance.ToString() + " map units";
                    else
                        sText = "Within " + this.SearchDistance.ToString() + " map units to " + this.LayerName;
                    break;
                case SpatialRelType.Within:
                    if (string.IsNullOrEmpty(this.LayerName))
                        sText = "Contains";
                    else
                        sText = "Contained by " + this.LayerName;
                    break;
                case SpatialRelType.Contains:
                    if (string.IsNullOrEmpty(this.LayerName))
                        sText = "Completely Within";
                    else
                        sText = "Completely Within " + this.LayerName;
                    break;
            }

            return sText;
        }

        /// <summary>
        /// Formats the query as Name(statement), or just Name when the statement is empty,
        /// optionally followed by the comment; it normalizes this query as a side effect through
        /// GetQueryStatement.
        /// </summary>
        public string GetDisplayText(bool bAddComment = false)
        {
            string pStatement = "";
            if (this.DataSourceType == DataSourceType.ExternalLayer && this.SpatialJoin)
            {
                pStatement = "Spatial: " + this.GetSpatialText();
            }
            else
            {
                pStatement = this.GetQueryStatement();
            }

            string pText = "";
            if (string.IsNullOrEmpty(pStatement))
                pText = this.Name;
            else
                pText = this.Name + "(" + pStatement + ")";

            if (bAddComment && !string.IsNullOrEmpty(this.Comment))
            {
                pText = pText + ", " + this.Comment;
            }

            return pText;
        }

        /// <summary>
        /// Special queries produce descriptive text, UseExpression returns the raw Expression, and
        /// all other queries render the tree in display form.
        /// </summary>
        public string GetQueryStatement(bool bIsUSUnit = true)
        {
            this.EnsurePortableValues();
            string pStatement = "";
            if (this.DataSourceType == DataSourceType.SpecialQuery)
            {
                // SQValue is printed with the current culture's default double format.
                string sValue = this.SQValue.ToString();
                pStatement = GetSpecialQueryStatement(this.SQType, this.SQValueType, sValue, bIsUSUnit);
            }
            else
            {
                if (this.UseExpression)
                {
                    pStatement = this.Expression;
                }
                else
                {
                    pStatement = this.RenderExpression(this.GetExecutableExpression(), QueryRenderTarget.Display, true);
                }
            }

            return pStatement;
        }

        public string ArcGISWhereClauseRenderer()
        {
            return this.GetArcGISWhereClause();
        }

        /// <summary>
        /// Special queries have no where clause and yield an empty string; otherwise this mirrors
        /// GetQueryStatement but renders the tree for ArcGIS.
        /// </summary>
        public string GetArcGISWhereClause()
        {
            this.EnsurePortableValues();
            if (this.DataSourceType == DataSourceType.SpecialQuery)
                return "";

            if (this.UseExpression)
                return this.Expression;

            return this.RenderExpression(this.GetExecutableExpression(), QueryRenderTarget.ArcGIS, true);
        }

        /// <summary>
        /// Renders the tree recursively, dropping empty clauses. A group with one clause left is
        /// unwrapped, nested groups with more are parenthesized, and the root is not; And(A, Or(B,
        /// C)) gives "A and (B or C)". Any operator other than And renders as " or ".
        /// </summary>
        private string RenderExpression(QueryExpressionInfo pExpression, QueryRenderTarget nTarget, bool bIsRoot)
        {
            if (pExpression == null)
                return "";

            if (pExpression.IsCondition)
            {
                return this.GetRenderedQueryClause(pExpression, nTarget);
            }

            List<string> pClauses = this.GetExpressionChildren(pExpression).Select(p => this.RenderExpression(p, nTarget, false)).Where(p => !string.IsNullOrEmpty(p)).ToList();
            if (pClauses.Count < 1)
                return "";

            string sLogicalOperator = pExpression.LogicalOperator == QueryLogicalOperator.And ? " and " : " or ";
            string sClause = string.Join(sLogicalOperator, pClauses);
            if (!bIsRoot && pClauses.Count > 1)
                sClause = "(" + sClause + ")";
            return sClause;
        }

        /// <summary>
        /// ArcGIS produces quoted, escaped SQL-style literals, while Display produces readable text
        /// without quoting.
        /// </summary>
        private enum QueryRenderTarget
        {
            ArcGIS,
            Display
        }
    }
}
