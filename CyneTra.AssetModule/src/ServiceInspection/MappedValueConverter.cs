/*
 * Converts a raw value into a requested target type and reports success as a bool instead of
 * throwing. TryConvert reduces Nullable<T> to T and handles null, DBNull and values already of the
 * target type. It then turns the source into invariant-culture text and picks a parser by target
 * type. Booleans, enums and numbers go to private helpers, and the enum helper falls back to the
 * numeric helper for the enum's underlying type. The class holds no state.
 */
using System;
using System.Globalization;

namespace CyneTra.AssetModule.ServiceInspection
{

    /// <summary>
    /// Chuyển đổi giá trị gốc lấy được từ provider hoặc engine mapping sang kiểu dữ liệu mong muốn.
    /// </summary>
    public static class MappedValueConverter
    {

        /// <summary>
        /// With invariant culture these styles accept surrounding spaces, a sign before or after,
        /// "." as decimal point, "," as group separator and an exponent, so "1,234.5" reads as
        /// 1234.5 and "5-" as -5 for signed types.
        /// </summary>
        private const NumberStyles NumericStyles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent;

        /// <summary>
        /// Thử chuyển đổi giá trị nguồn sang kiểu đích. Nếu không thể chuyển đổi thì trả về null.
        /// Hàm này cố gắng xử lý các kiểu phổ biến: numeric, DateTime, Guid, boolean, enum, chuỗi, GUID có/không dấu ngoặc.
        /// </summary>
        /// <param name="sourceValue">Giá trị gốc (có thể null hoặc DBNull).</param>
        /// <param name="targetType">Kiểu muốn chuyển đổi.</param>
        /// <param name="convertedValue">Giá trị đã chuyển đổi (hoặc null).</param>
        /// <returns>True nếu chuyển đổi thành công, false nếu thất bại.</returns>
        public static bool TryConvert(object sourceValue, Type targetType, out object convertedValue)
        {
            // On failure convertedValue is not always null: the Guid, DateTime, DateTimeOffset and
            // TimeSpan branches leave the parser's default value, and the boolean helper leaves
            // false, so callers must check the return value.
            convertedValue = null;
            if (targetType == null) return false;

            // Conversion works on T for a Nullable<T> target, so an int source for an int? target
            // passes the instance check below unchanged.
            var underlying = Nullable.GetUnderlyingType(targetType);
            var conversionType = underlying ?? targetType;

            // Example: int? gives true with null, string gives true with null, int gives false.
            if (sourceValue == null || sourceValue == DBNull.Value)
            {
                // Nếu target là nullable thì trả về null hợp lệ, nếu là non-nullable thì không
                return underlying != null || !targetType.IsValueType;
            }

            // A string source for a string target ends here, so the string branch below only sees
            // non-string sources.
            if (conversionType.IsInstanceOfType(sourceValue))
            {
                convertedValue = sourceValue;
                return true;
            }

            if (conversionType == typeof(string))
            {
                var sfs = sourceValue as IFormattable;
                // Formatting with invariant culture keeps the text independent of the machine,
                // e.g. the double 1.5 becomes "1.5" even where the current culture uses a comma.
                convertedValue = sfs != null ? sfs.ToString(null, CultureInfo.InvariantCulture) : sourceValue.ToString();
                return true;
            }

            var formattable = sourceValue as IFormattable;
            // The same invariant text feeds every parser below, and the numeric parsers also use
            // invariant culture, so a number written out here reads back correctly.
            var text = formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : sourceValue.ToString() ?? string.Empty;

            // Bool
            if (conversionType == typeof(bool))
            {
                return TryConvertBoolean(text, out convertedValue);
            }

            // Guid
            if (conversionType == typeof(Guid))
            {
                var res = Guid.TryParse(text, out var guid);
                convertedValue = guid;
                return res;
            }

            // DateTime/DateTimeOffset
            if (conversionType == typeof(DateTime))
            {
                // DateTimeOffset.DateTime keeps the clock time and drops the offset.
                if (sourceValue is DateTimeOffset dto)
                {
                    convertedValue = dto.DateTime;
                    return true;
                }
                // Current culture is tried first, so ambiguous text such as "03/04/2020" takes the
                // current culture's day and month order, and invariant culture is used only when
                // that fails.
                var okdt = DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dt) ||
                           DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
                convertedValue = dt;
                return okdt;
            }

            if (conversionType == typeof(DateTimeOffset))
            {
                // A DateTime source was written in invariant culture above, so it is read back the same way first.
                var okdto = (sourceValue is DateTime && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dto)) ||
                            DateTimeOffset.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out dto) ||
                            DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out dto);
                convertedValue = dto;
                return okdto;
            }

            // TimeSpan
            if (conversionType == typeof(TimeSpan))
            {
                // Example: "1.02:03:04" is read as one day, two hours, three minutes and four
                // seconds.
                var okts = TimeSpan.TryParse(text, CultureInfo.CurrentCulture, out var ts) ||
                           TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out ts);
                convertedValue = ts;
                return okts;
            }

            // Char
            if (conversionType == typeof(char))
            {
                // Only text of exactly one character converts, so "" and "ab" both fail.
                if (text?.Length == 1)
                {
                    convertedValue = text[0];
                    return true;
                }
                return false;
            }

            // Enum
            if (conversionType.IsEnum)
            {
                return TryConvertEnum(text, conversionType, out convertedValue);
            }

            // Any target type not handled above ends here and fails, because the numeric helper
            // returns false for types outside its list.
            return TryConvertNumeric(text, conversionType, out convertedValue);
        }

        /// <summary>
        /// Accepts what bool.TryParse accepts, then a fixed set of tokens compared
        /// case-insensitively. Any other text, such as "2", returns false with convertedValue left
        /// false.
        /// </summary>
        private static bool TryConvertBoolean(string text, out object convertedValue)
        {
            convertedValue = false;
            if (string.IsNullOrWhiteSpace(text)) return false;

            var normalized = text.Trim();

            if (bool.TryParse(normalized, out var parsed))
            {
                convertedValue = parsed;
                return true;
            }

            // Common truthy tokens
            if (string.Equals(normalized, "1", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(normalized, "yes", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(normalized, "y", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(normalized, "checked", StringComparison.OrdinalIgnoreCase))
            {
                convertedValue = true;
                return true;
            }

            if (string.Equals(normalized, "0", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(normalized, "no", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(normalized, "n", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(normalized, "unchecked", StringComparison.OrdinalIgnoreCase))
            {
                convertedValue = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries a case-insensitive name parse first, then parses the text as the enum's underlying
        /// integral type. The numeric result is kept only when it is a defined member.
        /// </summary>
        private static bool TryConvertEnum(string text, Type enumType, out object convertedValue)
        {
            convertedValue = null;
            if (string.IsNullOrWhiteSpace(text)) return false;

            if (Enum.TryParse(enumType, text, true, out var result))
            {
                convertedValue = result;
                return true;
            }

            // Try numeric underlying
            var underlying = Enum.GetUnderlyingType(enumType);
            // The numeric helper returns a value of exactly the underlying type, which
            // Enum.IsDefined needs for a numeric argument. Example: "1e1" for an int-based enum is
            // read as 10 through the exponent style.
            if (TryConvertNumeric(text, underlying, out var numeric) && numeric != null)
            {
                // A value that is not a single declared member is rejected, e.g. 3 when only 1 and
                // 2 are declared.
                if (Enum.IsDefined(enumType, numeric))
                {
                    convertedValue = Enum.ToObject(enumType, numeric);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each check matches one target type. When the type matches but parsing fails, the later
        /// checks cannot match, so control reaches the final false. Out-of-range input fails, such
        /// as "300" for byte or "-5" for uint.
        /// </summary>
        private static bool TryConvertNumeric(string text, Type conversionType, out object convertedValue)
        {
            convertedValue = null;
            if (string.IsNullOrWhiteSpace(text)) return false;

            if (conversionType == typeof(byte) && byte.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var b))
            {
                convertedValue = b;
                return true;
            }

            if (conversionType == typeof(sbyte) && sbyte.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var sb))
            {
                convertedValue = sb;
                return true;
            }

            if (conversionType == typeof(short) && short.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var s))
            {
                convertedValue = s;
                return true;
            }

            if (conversionType == typeof(ushort) && ushort.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var us))
            {
                convertedValue = us;
                return true;
            }

            // Integral parsing with these styles accepts exponents and zero fractions, so "1e3"
            // gives 1000 and "5.0" gives 5, while "5.5" fails.
            if (conversionType == typeof(int) && int.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var i))
            {
                convertedValue = i;
                return true;
            }

            if (conversionType == typeof(uint) && uint.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var ui))
            {
                convertedValue = ui;
                return true;
            }

            if (conversionType == typeof(long) && long.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var l))
            {
                convertedValue = l;
                return true;
            }

            if (conversionType == typeof(ulong) && ulong.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var ul))
            {
                convertedValue = ul;
                return true;
            }

            if (conversionType == typeof(float) && float.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var f))
            {
                convertedValue = f;
                return true;
            }

            if (conversionType == typeof(double) && double.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var d))
            {
                convertedValue = d;
                return true;
            }

            if (conversionType == typeof(decimal) && decimal.TryParse(text, NumericStyles, CultureInfo.InvariantCulture, out var dec))
            {
                convertedValue = dec;
                return true;
            }

            return false;
        }
    }
}
