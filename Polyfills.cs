// Members of newer .NET that .NET Framework 4.8 lacks and the Polyfill package does not add in
// this form (static extension members). Compiled into every project (Directory.Build.props);
// Embedded keeps each assembly's copy invisible to the others, InternalsVisibleTo included.
using System.Diagnostics;
using System.Threading.Tasks;

namespace System;

[Microsoft.CodeAnalysis.Embedded]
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

    extension(Task task)
    {
        public bool IsCompletedSuccessfully => task.Status == TaskStatus.RanToCompletion;
    }

    extension(Environment)
    {
        /// <summary>Milliseconds on the monotonic high-resolution clock.</summary>
        public static long TickCount64 => Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
    }

    extension(ValueTask)
    {
        public static ValueTask<TResult> FromResult<TResult>(TResult result) => new(result);
    }

    extension(IO.Path)
    {
        /// <summary>Whether the path is absolute: a drive and a separator or a UNC share, or from '/' on Unix.</summary>
        public static bool IsPathFullyQualified(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (IO.Path.DirectorySeparatorChar == '/') return path.StartsWith("/", StringComparison.Ordinal);
            static bool IsSeparator(char c) => c == '\\' || c == '/';
            if (path.Length >= 2 && IsSeparator(path[0]) && IsSeparator(path[1])) return true;
            return path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && IsSeparator(path[2]);
        }
    }

    extension(Enum)
    {
        /// <summary>Parses a name or number of the enum type; false, with a null result, when it is none.</summary>
        public static bool TryParse(Type enumType, string value, out object result) => TryParse(enumType, value, false, out result);

        /// <summary>Parses a name or number of the enum type; false, with a null result, when it is none.</summary>
        public static bool TryParse(Type enumType, string value, bool ignoreCase, out object result)
        {
            result = null;
            if (string.IsNullOrWhiteSpace(value)) return false;
            try { result = Enum.Parse(enumType, value, ignoreCase); return true; }
            catch (ArgumentException) { return false; }
            catch (OverflowException) { return false; }
        }
    }

    extension(string text)
    {
        public string Replace(string oldValue, string? newValue, StringComparison comparisonType)
        {
            if (comparisonType == StringComparison.Ordinal) return text.Replace(oldValue, newValue);
            var builder = new Text.StringBuilder();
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

// A second class: two static extension properties of one name would clash in one class.
[Microsoft.CodeAnalysis.Embedded]
internal static class BclDateTimeOffsetPolyfills
{
    extension(DateTimeOffset)
    {
        public static DateTimeOffset UnixEpoch => new(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
    }
}
