
namespace System;

/// <summary>Newer BCL calls the code makes that .NET Framework 4.8 lacks (and the Polyfill package doesn't add).</summary>
internal static class BclPolyfill
{
    extension(Enum)
    {
        public static bool TryParse(Type enumType, string value, out object result) => TryParse(enumType, value, false, out result);

        public static bool TryParse(Type enumType, string value, bool ignoreCase, out object result)
        {
            result = null;
            if (string.IsNullOrWhiteSpace(value)) return false;
            try { result = Enum.Parse(enumType, value, ignoreCase); return true; }
            catch (ArgumentException) { return false; }
            catch (OverflowException) { return false; }
        }
    }

    extension(double)
    {
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }
}
