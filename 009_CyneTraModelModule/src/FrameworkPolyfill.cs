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
}
