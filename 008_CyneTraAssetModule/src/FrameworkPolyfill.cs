using System;
using System.IO;

/// <summary>
/// Framework members the module calls that .NET Framework 4.8 lacks and the Polyfill package
/// doesn't add, in its way (static extension members).
/// </summary>
internal static class FrameworkPolyfill
{
    extension(Path)
    {
        /// <summary>Whether the path is absolute: a drive and a separator or a UNC share, or from '/' on Unix.</summary>
        public static bool IsPathFullyQualified(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (Path.DirectorySeparatorChar == '/') return path.StartsWith("/", StringComparison.Ordinal);
            static bool IsSeparator(char c) => c == '\\' || c == '/';
            if (path.Length >= 2 && IsSeparator(path[0]) && IsSeparator(path[1])) return true;
            return path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && IsSeparator(path[2]);
        }
    }

    extension(double)
    {
        /// <summary>Neither NaN nor infinite.</summary>
        public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
    }

    extension(float)
    {
        /// <summary>Neither NaN nor infinite.</summary>
        public static bool IsFinite(float f) => !float.IsNaN(f) && !float.IsInfinity(f);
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
            try
            {
                result = Enum.Parse(enumType, value, ignoreCase);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }

    extension(System.Windows.Forms.FolderBrowserDialog dialog)
    {
        /// <summary>
        /// Whether the description is the dialog's title. The .NET Framework dialog has no such
        /// option and always shows the description inside the dialog, so the value is only kept.
        /// </summary>
        public bool UseDescriptionForTitle
        {
            get => UseDescriptionForTitleValues.TryGetValue(dialog, out var value) && (bool)value;
            set { UseDescriptionForTitleValues.Remove(dialog); UseDescriptionForTitleValues.Add(dialog, value); }
        }
    }

    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<System.Windows.Forms.FolderBrowserDialog, object> UseDescriptionForTitleValues = new();
}
