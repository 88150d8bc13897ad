using System.Globalization;

namespace CyneTra.Editor.SWMM;

/// <summary>The number reads the editor's dialogs need (CyneTra.Core.Utl.StringHandling is above this assembly).</summary>
internal static class StringHandling
{
    public static int Str2Int(string s, int nDefault)
    {
        return int.TryParse(s?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : nDefault;
    }

    public static double Str2Dbl(string s, double rDefault)
    {
        return double.TryParse(s?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r : rDefault;
    }
}
