using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyneTra.Core.Utl;

/// <summary>
/// Token, number, date and database-value conversions used by the model readers and the forms.
/// Numbers are read and written with the invariant culture, as the model files hold them.
/// </summary>
public static class StringHandling
{
    private static readonly string[] m_pDateFormats =
    {
        "MM/dd/yyyy", "M/d/yyyy", "MM/dd/yyyy HH:mm", "M/d/yyyy H:mm", "MM/dd/yyyy HH:mm:ss", "M/d/yyyy H:mm:ss",
        "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd", "dd.MM.yyyy"
    };

    private static bool IsBlankDelimiter(string sDelimiter)
    {
        return string.IsNullOrEmpty(sDelimiter) || sDelimiter.Trim().Length == 0;
    }

    /// <summary>
    /// The text before the first delimiter, trimmed. A blank delimiter (space or tab, the default)
    /// stands for any run of spaces and tabs, so "J1  10\t5" gives "J1" whichever of them the
    /// file uses. Without the delimiter the whole text is the token.
    /// </summary>
    public static string GetFirstToken(this string sText, string sDelimiter = "\t")
    {
        if (string.IsNullOrEmpty(sText)) return "";
        if (IsBlankDelimiter(sDelimiter))
        {
            string s = sText.TrimStart(' ', '\t');
            int i = s.IndexOfAny(new[] { ' ', '\t' });
            return i < 0 ? s.TrimEnd() : s.Substring(0, i);
        }
        int n = sText.IndexOf(sDelimiter, StringComparison.Ordinal);
        return (n < 0 ? sText : sText.Substring(0, n)).Trim();
    }

    /// <summary>The text after the first token and its delimiter, trimmed ("" when there is no delimiter).</summary>
    public static string TrimFirstToken(this string sText, string sDelimiter = "\t")
    {
        if (string.IsNullOrEmpty(sText)) return "";
        if (IsBlankDelimiter(sDelimiter))
        {
            string s = sText.TrimStart(' ', '\t');
            int i = s.IndexOfAny(new[] { ' ', '\t' });
            return i < 0 ? "" : s.Substring(i).Trim(' ', '\t');
        }
        int n = sText.IndexOf(sDelimiter, StringComparison.Ordinal);
        return n < 0 ? "" : sText.Substring(n + sDelimiter.Length).Trim();
    }

    public static string TrimLastCharacter(string sText)
    {
        return string.IsNullOrEmpty(sText) ? "" : sText.Substring(0, sText.Length - 1);
    }

    public static bool IsNumeric(string sText)
    {
        return double.TryParse(sText?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _);
    }

    public static double Str2Dbl(this string sText, double rDefault = 0)
    {
        return double.TryParse(sText?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r : rDefault;
    }

    public static double? Str2DblNullale(string sText)
    {
        return double.TryParse(sText?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r : null;
    }

    public static float Str2Single(this string sText, float rDefault = 0)
    {
        return float.TryParse(sText?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float r) ? r : rDefault;
    }

    /// <summary>Whole numbers; a decimal such as "2.0" is rounded.</summary>
    public static int Str2Int(this string sText, int nDefault = 0)
    {
        if (int.TryParse(sText?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)) return n;
        return double.TryParse(sText?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? (int)Math.Round(r) : nDefault;
    }

    /// <summary>YES, TRUE, ON, Y or a non-zero number are true; NO, FALSE, OFF, N or 0 are false.</summary>
    public static bool Str2Bool(this string sText, bool bDefault = false)
    {
        string s = sText?.Trim().ToUpperInvariant();
        if (string.IsNullOrEmpty(s)) return bDefault;
        if (s == "YES" || s == "TRUE" || s == "ON" || s == "Y") return true;
        if (s == "NO" || s == "FALSE" || s == "OFF" || s == "N") return false;
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r != 0 : bDefault;
    }

    /// <summary>A number, or a percentage: "90%" gives 0.9, "0.9" gives 0.9.</summary>
    public static double Pct2Dbl(string sText, double rDefault = 0)
    {
        string s = sText?.Trim() ?? "";
        if (s.EndsWith("%")) return Str2Dbl(s.TrimEnd('%'), rDefault * 100) / 100;
        return Str2Dbl(s, rDefault);
    }

    /// <summary>A link status as the engine codes it: CLOSED 0, OPEN 1, a number as it is; other text gives nDefault.</summary>
    public static int Str2Status(string sText, int nDefault = 3)
    {
        string s = sText?.Trim().ToUpperInvariant() ?? "";
        if (s == "CLOSED" || s == "CLOSE" || s == "OFF") return 0;
        if (s == "OPEN" || s == "ON") return 1;
        return Str2Int(s, nDefault);
    }

    public static List<string> Str2List(string sText, string sDelimiter = ",")
    {
        if (string.IsNullOrWhiteSpace(sText)) return new List<string>();
        return sText.Split(new[] { sDelimiter }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    /// <summary>True when sItem is one of the comma separated entries of sList (case ignored).</summary>
    public static bool ContainString(string sList, string sItem)
    {
        if (string.IsNullOrWhiteSpace(sList) || string.IsNullOrWhiteSpace(sItem)) return false;
        return Str2List(sList, ",").Any(s => string.Equals(s, sItem.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public static bool StrMatch(this string sText, string sOther, StringComparison nComparison = StringComparison.Ordinal)
    {
        return string.Equals(sText ?? "", sOther ?? "", nComparison);
    }

    public static bool EndsWithString(string sText, string sEnd, StringComparison nComparison)
    {
        return sText != null && sEnd != null && sText.EndsWith(sEnd, nComparison);
    }

    /// <summary>Wildcard match of an ID: * stands for any text and ? for one character (case ignored).</summary>
    public static bool IsPatternMatch(string sText, string sPattern)
    {
        if (sText == null || sPattern == null) return false;
        string sRegex = "^" + Regex.Escape(sPattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        return Regex.IsMatch(sText, sRegex, RegexOptions.IgnoreCase);
    }

    /// <summary>An enum member as words: HOURLY gives "Hourly", MODIFIED_HORTON gives "Modified Horton".</summary>
    public static string ToReadableString(this Enum nValue)
    {
        string s = nValue.ToString().Replace('_', ' ').ToLowerInvariant();
        return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s);
    }

    public static bool IsDate(string sText)
    {
        return !string.IsNullOrWhiteSpace(sText) && (sText.Contains("/") || sText.Contains("-"))
            && DateTime.TryParse(sText, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
    }

    /// <summary>Reads a date and time in the given format, else in the usual formats; DateTime.MinValue when it can't.</summary>
    public static DateTime ToDateTime(this string sText, string sFormat = null)
    {
        string s = sText?.Trim() ?? "";
        if (!string.IsNullOrEmpty(sFormat) && DateTime.TryParseExact(s, sFormat, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime d)) return d;
        if (DateTime.TryParseExact(s, m_pDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
        return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d) ? d : DateTime.MinValue;
    }

    public static DateTime ConvertToDateTime(string sText)
    {
        return ToDateTime(sText);
    }

    public static DateTime ConvertToDate(this string sText)
    {
        return ToDateTime(sText).Date;
    }

    public static DateTime StrToDate(string sText)
    {
        return ToDateTime(sText);
    }

    /// <summary>A time of day ("13:05", "1:05 PM") on DateTime.MinValue's date; DateTime.MinValue when it can't be read.</summary>
    public static DateTime StrToTime(string sText)
    {
        DateTime d = ToDateTime("01/01/2000 " + (sText?.Trim() ?? ""));
        return d == DateTime.MinValue ? d : DateTime.MinValue + d.TimeOfDay;
    }

    /// <summary>The time of day of a clock text in 24-hour "H:mm" form, as the model's controls write it.</summary>
    public static string GetTimeOfDay(string sTime)
    {
        TimeSpan t = StrToTime(sTime).TimeOfDay;
        return (int)t.TotalHours + ":" + t.Minutes.ToString("00");
    }

    /// <summary>Days since 30 Dec 1899 with the time as a fraction (the OLE automation date), so dates compare as numbers.</summary>
    public static double ToDecimalDays(DateTime dDate)
    {
        return dDate.ToOADate();
    }

    public static double ToDecimalDays(DateTime? dDate)
    {
        return dDate.HasValue ? dDate.Value.ToOADate() : 0;
    }

    public static int ToDays(DateTime dDate)
    {
        return (int)dDate.ToOADate();
    }

    public static bool IsNull(object pValue)
    {
        return pValue == null || pValue == DBNull.Value;
    }

    public static string DBObj2Str(this object pValue)
    {
        if (IsNull(pValue)) return "";
        return Convert.ToString(pValue, CultureInfo.InvariantCulture);
    }

    public static double DBObj2Dbl(this object pValue, double rDefault = 0)
    {
        if (IsNull(pValue)) return rDefault;
        if (pValue is string s) return Str2Dbl(s, rDefault);
        try { return Convert.ToDouble(pValue, CultureInfo.InvariantCulture); } catch { return rDefault; }
    }

    public static double? DBObj2DblNullable(this object pValue)
    {
        if (IsNull(pValue)) return null;
        if (pValue is string s) return Str2DblNullale(s);
        try { return Convert.ToDouble(pValue, CultureInfo.InvariantCulture); } catch { return null; }
    }

    public static float DBObj2Float(this object pValue, float rDefault = 0)
    {
        return (float)DBObj2Dbl(pValue, rDefault);
    }

    public static int DBObj2Int(this object pValue, int nDefault = 0)
    {
        if (IsNull(pValue)) return nDefault;
        if (pValue is bool b) return b ? 1 : 0;
        if (pValue is string s) return Str2Int(s, nDefault);
        try { return Convert.ToInt32(pValue, CultureInfo.InvariantCulture); } catch { return nDefault; }
    }

    public static bool DBObj2Bool(this object pValue, bool bDefault = false)
    {
        if (IsNull(pValue)) return bDefault;
        if (pValue is bool b) return b;
        return Str2Bool(DBObj2Str(pValue), bDefault);
    }

    /// <summary>The year of a date value, or a number taken as the year; 0 when there is none.</summary>
    public static int DBObj2Year(this object pValue)
    {
        if (IsNull(pValue)) return 0;
        if (pValue is DateTime d) return d.Year;
        if (pValue is string s && !IsNumeric(s))
        {
            DateTime t = ToDateTime(s);
            return t == DateTime.MinValue ? 0 : t.Year;
        }
        return DBObj2Int(pValue);
    }

    public static double Round(this double rValue, int nDecimals)
    {
        return Math.Round(rValue, Math.Max(0, Math.Min(15, nDecimals)));
    }

    /// <summary>A missing value stays missing; a value is rounded as above.</summary>
    public static double? Round(this double? rValue, int nDecimals)
    {
        return rValue.HasValue ? rValue.Value.Round(nDecimals) : null;
    }

    /// <summary>The number at the start of an output text such as "12.5 ft" (0 when there is none).</summary>
    public static double GetStringOutputValue(this string sValue)
    {
        return Str2Dbl(GetFirstToken(sValue, " "), 0);
    }

    public static bool IsWebPath(string sPath)
    {
        return !string.IsNullOrEmpty(sPath) && (sPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || sPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A media file's full path: web and rooted paths stay, a bare name is taken from sFolder.</summary>
    public static string GetMediaFullPath(string sFolder, string sFile)
    {
        if (string.IsNullOrEmpty(sFile) || IsWebPath(sFile) || Path.IsPathRooted(sFile) || string.IsNullOrEmpty(sFolder)) return sFile;
        if (IsWebPath(sFolder)) return sFolder.TrimEnd('/') + "/" + sFile.TrimStart('/');
        return Path.Combine(sFolder, sFile);
    }

    /// <summary>sFile relative to sFolder when it lies inside it; otherwise sFile as given.</summary>
    public static string GetRelativePath(string sFile, string sFolder)
    {
        if (string.IsNullOrEmpty(sFile) || string.IsNullOrEmpty(sFolder)) return sFile;
        string sFull = Path.GetFullPath(sFile), sBase = Path.GetFullPath(sFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase) ? sFull.Substring(sBase.Length) : sFile;
    }

    public static string GetCurrencySymbol()
    {
        return CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
    }
}
