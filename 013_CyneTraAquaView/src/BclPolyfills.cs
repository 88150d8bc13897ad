namespace System;

/// <summary>
/// Static members of newer .NET that net48 lacks and no served polyfill package supplies
/// (double.IsFinite, float.IsFinite, DateTime.UnixEpoch, string.Replace with a comparison). Internal, so each assembly that links
/// this file keeps its own copy.
/// </summary>
internal static class BclPolyfills
{
    extension(double)
    {
        public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
    }

    extension(float)
    {
        public static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    }

    extension(DateTime)
    {
        public static DateTime UnixEpoch => new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }

    extension(string text)
    {
        public string Replace(string oldValue, string? newValue, StringComparison comparisonType)
        {
            if (comparisonType == StringComparison.Ordinal) return text.Replace(oldValue, newValue);
            var builder = new System.Text.StringBuilder();
            var start = 0;
            int index;
            while ((index = text.IndexOf(oldValue, start, comparisonType)) >= 0)
            {
                builder.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }

            return builder.Append(text, start, text.Length - start).ToString();
        }
    }
}
