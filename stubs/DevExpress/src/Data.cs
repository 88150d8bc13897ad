// Stands in for DevExpress.Data and DevExpress.Data.Filtering (DevExpress WinForms, not served): sort, summary and
// selection types, and filter criteria that the grid evaluates on its rows, parsed from and written as text.
using System.Globalization;
using System.Text;

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }

    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }

    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }

    public enum CollectionChangeAction { Add, Remove, Refresh }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs() : this(CollectionChangeAction.Refresh, int.MinValue) { }
        public SelectionChangedEventArgs(CollectionChangeAction action, int controllerRow) { Action = action; ControllerRow = controllerRow; }
        public CollectionChangeAction Action { get; }
        public int ControllerRow { get; }
    }
}

namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType { Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like, BitwiseAnd, BitwiseOr, BitwiseXor, Divide, Modulo, Multiply, Plus, Minus }

    public enum GroupOperatorType { And, Or }

    public enum UnaryOperatorType { BitwiseNot, Plus, Minus, Not, IsNull }

    public enum FunctionOperatorType { None, Custom, IsNullOrEmpty, Contains, StartsWith, EndsWith, Upper, Lower, Len, Trim, Iif, IsNull }

    /// <summary>A filter expression over the named fields of a row.</summary>
    public abstract class CriteriaOperator
    {
        /// <summary>Evaluates the expression; the getter gives the value of a named field.</summary>
        public abstract object Evaluate(Func<string, object> getField);

        public bool Fit(Func<string, object> getField) => Evaluate(getField) is bool b && b;

        public static CriteriaOperator Parse(string text, params object[] parameters)
            => string.IsNullOrWhiteSpace(text) ? null : new CriteriaParser(text, parameters).ParseAll();

        public static string ToString(CriteriaOperator criteria) => criteria?.ToString() ?? "";

        public static bool operator true(CriteriaOperator criteria) => false;
        public static bool operator false(CriteriaOperator criteria) => false;
        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right) => GroupOperator.Combine(GroupOperatorType.And, left, right);
        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right) => GroupOperator.Combine(GroupOperatorType.Or, left, right);
        public static CriteriaOperator operator !(CriteriaOperator operand) => new UnaryOperator(UnaryOperatorType.Not, operand);

        public static bool CriteriaEquals(CriteriaOperator left, CriteriaOperator right) => ToString(left) == ToString(right);

        internal static int Compare(object left, object right)
        {
            if (IsNull(left) || IsNull(right)) return IsNull(left) ? (IsNull(right) ? 0 : -1) : 1;
            if (IsNumber(left) && IsNumber(right)) return Convert.ToDouble(left).CompareTo(Convert.ToDouble(right));
            if (IsNumber(left) != IsNumber(right))
            {
                var text = IsNumber(left) ? right : left;
                if (double.TryParse(Convert.ToString(text, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var number))
                    return IsNumber(left) ? Convert.ToDouble(left).CompareTo(number) : number.CompareTo(Convert.ToDouble(right));
            }
            if (left is DateTime || right is DateTime) return Convert.ToDateTime(left).CompareTo(Convert.ToDateTime(right));
            if (left is bool || right is bool) return Convert.ToBoolean(left).CompareTo(Convert.ToBoolean(right));
            if (left.GetType() == right.GetType() && left is IComparable comparable) return comparable.CompareTo(right);
            return string.Compare(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsNull(object value) => value == null || value is DBNull;

        internal static bool IsNumber(object value) => value is byte || value is short || value is int || value is long || value is float || value is double || value is decimal || value is sbyte || value is ushort || value is uint || value is ulong;

        internal static string Text(object value) => IsNull(value) ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }
        public OperandProperty(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; set; }
        public override object Evaluate(Func<string, object> getField) => getField(PropertyName);
        public override string ToString() => "[" + PropertyName + "]";
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }
        public OperandValue(object value) { Value = value; }
        public object Value { get; set; }
        public override object Evaluate(Func<string, object> getField) => Value;

        public override string ToString()
        {
            switch (Value)
            {
                case null: return "null";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case bool b: return b ? "True" : "False";
                case DateTime d: return "#" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "#";
                default: return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }
    }

    public class ConstantValue : OperandValue
    {
        public ConstantValue() { }
        public ConstantValue(object value) : base(value) { }
    }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator() { }
        public BinaryOperator(CriteriaOperator left, CriteriaOperator right, BinaryOperatorType type) { LeftOperand = left; RightOperand = right; OperatorType = type; }
        public BinaryOperator(string propertyName, object value, BinaryOperatorType type) : this(new OperandProperty(propertyName), value as CriteriaOperator ?? new OperandValue(value), type) { }
        public BinaryOperator(string propertyName, object value) : this(propertyName, value, BinaryOperatorType.Equal) { }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        public override object Evaluate(Func<string, object> getField)
        {
            var left = LeftOperand?.Evaluate(getField);
            var right = RightOperand?.Evaluate(getField);
            switch (OperatorType)
            {
                case BinaryOperatorType.Equal: return (IsNull(left) && IsNull(right)) || (!IsNull(left) && !IsNull(right) && Compare(left, right) == 0);
                case BinaryOperatorType.NotEqual: return !((IsNull(left) && IsNull(right)) || (!IsNull(left) && !IsNull(right) && Compare(left, right) == 0));
                case BinaryOperatorType.Greater: return !IsNull(left) && !IsNull(right) && Compare(left, right) > 0;
                case BinaryOperatorType.GreaterOrEqual: return !IsNull(left) && !IsNull(right) && Compare(left, right) >= 0;
                case BinaryOperatorType.Less: return !IsNull(left) && !IsNull(right) && Compare(left, right) < 0;
                case BinaryOperatorType.LessOrEqual: return !IsNull(left) && !IsNull(right) && Compare(left, right) <= 0;
                case BinaryOperatorType.Like: return Like(Text(left), Text(right));
                case BinaryOperatorType.Plus: return IsNumber(left) && IsNumber(right) ? (object)(Convert.ToDouble(left) + Convert.ToDouble(right)) : Text(left) + Text(right);
                case BinaryOperatorType.Minus: return Convert.ToDouble(left) - Convert.ToDouble(right);
                case BinaryOperatorType.Multiply: return Convert.ToDouble(left) * Convert.ToDouble(right);
                case BinaryOperatorType.Divide: return Convert.ToDouble(left) / Convert.ToDouble(right);
                case BinaryOperatorType.Modulo: return Convert.ToDouble(left) % Convert.ToDouble(right);
                // BitwiseAnd, BitwiseOr and BitwiseXor evaluate to null in this stub, unlike the
                // DevExpress evaluator, which computes them.
                default: return null;
            }
        }

        private static bool Like(string text, string pattern)
        {
            var regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(text, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
        }

        public override string ToString()
        {
            string op;
            switch (OperatorType)
            {
                case BinaryOperatorType.Equal: op = "="; break;
                case BinaryOperatorType.NotEqual: op = "<>"; break;
                case BinaryOperatorType.Greater: op = ">"; break;
                case BinaryOperatorType.GreaterOrEqual: op = ">="; break;
                case BinaryOperatorType.Less: op = "<"; break;
                case BinaryOperatorType.LessOrEqual: op = "<="; break;
                case BinaryOperatorType.Like: op = "Like"; break;
                case BinaryOperatorType.Plus: op = "+"; break;
                case BinaryOperatorType.Minus: op = "-"; break;
                case BinaryOperatorType.Multiply: op = "*"; break;
                case BinaryOperatorType.Divide: op = "/"; break;
                case BinaryOperatorType.Modulo: op = "%"; break;
                default: op = OperatorType.ToString(); break;
            }
            return LeftOperand + " " + op + " " + RightOperand;
        }
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator() { }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) { OperatorType = type; Operands.AddRange(operands.Where(o => !ReferenceEquals(o, null))); }
        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands) : this(type, operands.ToArray()) { }

        public GroupOperatorType OperatorType { get; set; }
        public List<CriteriaOperator> Operands { get; } = new List<CriteriaOperator>();

        public static CriteriaOperator Combine(GroupOperatorType type, params CriteriaOperator[] operands)
        {
            var parts = operands.Where(o => !ReferenceEquals(o, null)).ToArray();
            return parts.Length == 0 ? null : parts.Length == 1 ? parts[0] : new GroupOperator(type, parts);
        }

        public static CriteriaOperator And(params CriteriaOperator[] operands) => Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator Or(params CriteriaOperator[] operands) => Combine(GroupOperatorType.Or, operands);

        public override object Evaluate(Func<string, object> getField)
            => OperatorType == GroupOperatorType.And ? Operands.All(o => o.Fit(getField)) : Operands.Any(o => o.Fit(getField));

        public override string ToString()
            => string.Join(OperatorType == GroupOperatorType.And ? " And " : " Or ", Operands.Select(o => o is GroupOperator ? "(" + o + ")" : o.ToString()));
    }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator() { }
        public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand) { OperatorType = type; Operand = operand; }
        public UnaryOperator(UnaryOperatorType type, string propertyName) : this(type, new OperandProperty(propertyName)) { }

        public UnaryOperatorType OperatorType { get; set; }
        public CriteriaOperator Operand { get; set; }

        public override object Evaluate(Func<string, object> getField)
        {
            var value = Operand?.Evaluate(getField);
            switch (OperatorType)
            {
                case UnaryOperatorType.Not: return !(value is bool b && b);
                case UnaryOperatorType.IsNull: return IsNull(value);
                case UnaryOperatorType.Minus: return -Convert.ToDouble(value);
                // BitwiseNot and Plus give the operand's value back unchanged in this stub, unlike
                // DevExpress, where BitwiseNot yields the bitwise complement.
                default: return value;
            }
        }

        public override string ToString()
        {
            switch (OperatorType)
            {
                case UnaryOperatorType.Not: return "Not (" + Operand + ")";
                case UnaryOperatorType.IsNull: return Operand + " Is Null";
                case UnaryOperatorType.Minus: return "-" + Operand;
                default: return Operand?.ToString() ?? "";
            }
        }
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator() { }
        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) { OperatorType = type; Operands.AddRange(operands); }
        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands) : this(FunctionOperatorType.Custom, new[] { (CriteriaOperator)new OperandValue(customFunctionName) }.Concat(operands).ToArray()) { }

        public FunctionOperatorType OperatorType { get; set; }
        public List<CriteriaOperator> Operands { get; } = new List<CriteriaOperator>();

        public override object Evaluate(Func<string, object> getField)
        {
            var values = Operands.Select(o => o?.Evaluate(getField)).ToList();
            object At(int i) => i < values.Count ? values[i] : null;
            switch (OperatorType)
            {
                case FunctionOperatorType.IsNullOrEmpty: return Text(At(0)).Length == 0;
                case FunctionOperatorType.IsNull: return values.Count > 1 ? (IsNull(At(0)) ? At(1) : At(0)) : IsNull(At(0));
                case FunctionOperatorType.Contains: return Text(At(0)).IndexOf(Text(At(1)), StringComparison.OrdinalIgnoreCase) >= 0;
                case FunctionOperatorType.StartsWith: return Text(At(0)).StartsWith(Text(At(1)), StringComparison.OrdinalIgnoreCase);
                case FunctionOperatorType.EndsWith: return Text(At(0)).EndsWith(Text(At(1)), StringComparison.OrdinalIgnoreCase);
                case FunctionOperatorType.Upper: return Text(At(0)).ToUpperInvariant();
                case FunctionOperatorType.Lower: return Text(At(0)).ToLowerInvariant();
                case FunctionOperatorType.Trim: return Text(At(0)).Trim();
                case FunctionOperatorType.Len: return Text(At(0)).Length;
                case FunctionOperatorType.Iif: return At(0) is bool b && b ? At(1) : At(2);
                // Custom functions, and any function type not listed above, evaluate to null in
                // this stub, unlike the DevExpress evaluator, which runs the built-in functions
                // and registered custom functions.
                default: return null;
            }
        }

        public override string ToString()
        {
            if (OperatorType == FunctionOperatorType.Custom && Operands.Count > 0 && Operands[0] is OperandValue name)
                return Convert.ToString(name.Value) + "(" + string.Join(", ", Operands.Skip(1)) + ")";
            return OperatorType + "(" + string.Join(", ", Operands) + ")";
        }
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator() { }
        public InOperator(CriteriaOperator left, IEnumerable<CriteriaOperator> operands) { LeftOperand = left; Operands.AddRange(operands); }
        public InOperator(string propertyName, System.Collections.IEnumerable values)
            : this(new OperandProperty(propertyName), values.Cast<object>().Select(v => v as CriteriaOperator ?? new OperandValue(v))) { }
        public InOperator(CriteriaOperator left, params CriteriaOperator[] operands) : this(left, (IEnumerable<CriteriaOperator>)operands) { }

        public CriteriaOperator LeftOperand { get; set; }
        public List<CriteriaOperator> Operands { get; } = new List<CriteriaOperator>();

        public override object Evaluate(Func<string, object> getField)
        {
            var left = LeftOperand?.Evaluate(getField);
            return Operands.Any(o => { var v = o.Evaluate(getField); return IsNull(left) ? IsNull(v) : !IsNull(v) && Compare(left, v) == 0; });
        }

        public override string ToString() => LeftOperand + " In (" + string.Join(", ", Operands) + ")";
    }

    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator() { }
        public BetweenOperator(CriteriaOperator test, CriteriaOperator begin, CriteriaOperator end) { TestExpression = test; BeginExpression = begin; EndExpression = end; }
        public BetweenOperator(string propertyName, object begin, object end)
            : this(new OperandProperty(propertyName), begin as CriteriaOperator ?? new OperandValue(begin), end as CriteriaOperator ?? new OperandValue(end)) { }

        public CriteriaOperator TestExpression { get; set; }
        public CriteriaOperator BeginExpression { get; set; }
        public CriteriaOperator EndExpression { get; set; }

        public override object Evaluate(Func<string, object> getField)
        {
            var value = TestExpression?.Evaluate(getField);
            var begin = BeginExpression?.Evaluate(getField);
            var end = EndExpression?.Evaluate(getField);
            return !IsNull(value) && Compare(value, begin) >= 0 && Compare(value, end) <= 0;
        }

        public override string ToString() => TestExpression + " Between(" + BeginExpression + ", " + EndExpression + ")";
    }

    /// <summary>Reads the criteria text that ToString writes: [Field], literals, comparisons, And/Or/Not, In, Between, Is Null and functions.</summary>
    internal sealed class CriteriaParser
    {
        private readonly string _text;
        private readonly object[] _parameters;
        private int _pos;
        private int _nextParameter;

        public CriteriaParser(string text, object[] parameters) { _text = text; _parameters = parameters ?? new object[0]; }

        public CriteriaOperator ParseAll()
        {
            var result = ParseOr();
            SkipSpace();
            if (_pos < _text.Length) throw new FormatException("Unexpected text in criteria at " + _pos + ": " + _text.Substring(_pos));
            return result;
        }

        private CriteriaOperator ParseOr()
        {
            var operands = new List<CriteriaOperator> { ParseAnd() };
            while (TakeWord("Or") || Take("||")) operands.Add(ParseAnd());
            return operands.Count == 1 ? operands[0] : new GroupOperator(GroupOperatorType.Or, operands);
        }

        private CriteriaOperator ParseAnd()
        {
            var operands = new List<CriteriaOperator> { ParseNot() };
            while (TakeWord("And") || Take("&&")) operands.Add(ParseNot());
            return operands.Count == 1 ? operands[0] : new GroupOperator(GroupOperatorType.And, operands);
        }

        private CriteriaOperator ParseNot()
        {
            if (TakeWord("Not") || Take("!")) return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            return ParseComparison();
        }

        private CriteriaOperator ParseComparison()
        {
            var left = ParseAdditive();
            if (TakeWord("Is"))
            {
                bool not = TakeWord("Not");
                Expect("Null");
                CriteriaOperator isNull = new UnaryOperator(UnaryOperatorType.IsNull, left);
                return not ? new UnaryOperator(UnaryOperatorType.Not, isNull) : isNull;
            }
            if (TakeWord("In"))
            {
                Expect("(");
                var items = new List<CriteriaOperator>();
                if (!Take(")")) { do items.Add(ParseAdditive()); while (Take(",")); Expect(")"); }
                return new InOperator(left, items);
            }
            if (TakeWord("Between"))
            {
                Expect("(");
                var begin = ParseAdditive();
                Expect(",");
                var end = ParseAdditive();
                Expect(")");
                return new BetweenOperator(left, begin, end);
            }
            if (TakeWord("Like")) return new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.Like);
            foreach (var (token, type) in new[] { ("<>", BinaryOperatorType.NotEqual), ("!=", BinaryOperatorType.NotEqual), (">=", BinaryOperatorType.GreaterOrEqual), ("<=", BinaryOperatorType.LessOrEqual), ("==", BinaryOperatorType.Equal), ("=", BinaryOperatorType.Equal), (">", BinaryOperatorType.Greater), ("<", BinaryOperatorType.Less) })
                if (Take(token)) return new BinaryOperator(left, ParseAdditive(), type);
            return left;
        }

        /// <summary>
        /// Multiplication and division share one level with addition and subtraction in this stub,
        /// read left to right, unlike the DevExpress parser, where * and / bind tighter. For
        /// example, "2 + 3 * 4" builds Multiply(Plus(2, 3), 4) here and evaluates to 20 rather than
        /// 14. The % that ToString writes for Modulo is also not read here, unlike DevExpress,
        /// which parses it.
        /// </summary>
        private CriteriaOperator ParseAdditive()
        {
            var left = ParsePrimary();
            while (true)
            {
                if (Take("+")) left = new BinaryOperator(left, ParsePrimary(), BinaryOperatorType.Plus);
                else if (PeekMinus()) { _pos++; left = new BinaryOperator(left, ParsePrimary(), BinaryOperatorType.Minus); }
                else if (Take("*")) left = new BinaryOperator(left, ParsePrimary(), BinaryOperatorType.Multiply);
                else if (Take("/")) left = new BinaryOperator(left, ParsePrimary(), BinaryOperatorType.Divide);
                else return left;
            }
        }

        private bool PeekMinus() { SkipSpace(); return _pos < _text.Length && _text[_pos] == '-'; }

        private CriteriaOperator ParsePrimary()
        {
            SkipSpace();
            if (_pos >= _text.Length) throw new FormatException("Criteria ends too early: " + _text);
            char c = _text[_pos];
            if (c == '(') { _pos++; var inner = ParseOr(); Expect(")"); return inner; }
            if (c == '[') { int end = _text.IndexOf(']', _pos); if (end < 0) throw new FormatException("Missing ] in criteria"); var name = _text.Substring(_pos + 1, end - _pos - 1); _pos = end + 1; return new OperandProperty(name); }
            if (c == '\'') return new OperandValue(ReadQuoted());
            if (c == '#') { int end = _text.IndexOf('#', _pos + 1); var date = DateTime.Parse(_text.Substring(_pos + 1, end - _pos - 1), CultureInfo.InvariantCulture); _pos = end + 1; return new OperandValue(date); }
            if (c == '?') { _pos++; return new OperandValue(_nextParameter < _parameters.Length ? _parameters[_nextParameter++] : null); }
            if (char.IsDigit(c) || c == '-' || c == '.') return new OperandValue(ReadNumber());
            if (char.IsLetter(c) || c == '_')
            {
                int start = _pos;
                while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_')) _pos++;
                var word = _text.Substring(start, _pos - start);
                if (word.Equals("True", StringComparison.OrdinalIgnoreCase)) return new OperandValue(true);
                if (word.Equals("False", StringComparison.OrdinalIgnoreCase)) return new OperandValue(false);
                if (word.Equals("Null", StringComparison.OrdinalIgnoreCase)) return new OperandValue(null);
                SkipSpace();
                if (_pos < _text.Length && _text[_pos] == '(')
                {
                    _pos++;
                    var args = new List<CriteriaOperator>();
                    if (!Take(")")) { do args.Add(ParseOr()); while (Take(",")); Expect(")"); }
                    if (Enum.TryParse(word, true, out FunctionOperatorType type) && type != FunctionOperatorType.Custom && type != FunctionOperatorType.None)
                        return new FunctionOperator(type, args.ToArray());
                    return new FunctionOperator(word, args.ToArray());
                }
                return new OperandProperty(word);
            }
            throw new FormatException("Unexpected character '" + c + "' in criteria: " + _text);
        }

        private string ReadQuoted()
        {
            var sb = new StringBuilder();
            _pos++;
            while (_pos < _text.Length)
            {
                if (_text[_pos] == '\'')
                {
                    if (_pos + 1 < _text.Length && _text[_pos + 1] == '\'') { sb.Append('\''); _pos += 2; continue; }
                    _pos++;
                    return sb.ToString();
                }
                sb.Append(_text[_pos++]);
            }
            throw new FormatException("Missing closing quote in criteria: " + _text);
        }

        private object ReadNumber()
        {
            int start = _pos;
            if (_text[_pos] == '-') _pos++;
            while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.' || _text[_pos] == 'e' || _text[_pos] == 'E')) _pos++;
            // Letters after the digits are skipped, and the type comes from the digits alone, so
            // 1.5m reads as a double here, unlike the DevExpress parser, which reads the m suffix
            // as a decimal.
            var token = _text.Substring(start, _pos - start);
            while (_pos < _text.Length && char.IsLetter(_text[_pos])) _pos++;
            if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i;
            if (long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
            return double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private void SkipSpace() { while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos])) _pos++; }

        private bool Take(string token)
        {
            SkipSpace();
            if (string.CompareOrdinal(_text, _pos, token, 0, token.Length) != 0) return false;
            _pos += token.Length;
            return true;
        }

        private bool TakeWord(string word)
        {
            SkipSpace();
            if (_pos + word.Length > _text.Length || string.Compare(_text, _pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
            int end = _pos + word.Length;
            if (end < _text.Length && (char.IsLetterOrDigit(_text[end]) || _text[end] == '_')) return false;
            _pos = end;
            return true;
        }

        private void Expect(string token)
        {
            if (!(char.IsLetter(token[0]) ? TakeWord(token) : Take(token))) throw new FormatException("Expected '" + token + "' in criteria: " + _text);
        }
    }
}

namespace DevExpress.Data.Filtering.Helpers
{
    public enum ClauseType
    {
        Equals, DoesNotEqual, Greater, GreaterOrEqual, Less, LessOrEqual, Between, NotBetween, Contains, DoesNotContain,
        BeginsWith, EndsWith, Like, NotLike, IsNull, IsNotNull, AnyOf, NoneOf, IsNullOrEmpty, IsNotNullOrEmpty,
        IsBeyondThisYear, IsLaterThisYear, IsLaterThisMonth, IsNextWeek, IsLaterThisWeek, IsTomorrow, IsToday, IsYesterday,
        IsEarlierThisWeek, IsLastWeek, IsEarlierThisMonth, IsEarlierThisYear, IsPriorThisYear, IsThisWeek, IsThisMonth,
        IsThisYear, IsLastMonth, IsYearToDate
    }
}
