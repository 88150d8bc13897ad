// Members of newer .NET that net48 lacks and the Polyfill package does not add in this form
// (static extension members and ReferenceEqualityComparer).
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace System
{
    internal static class AquaTwinFrameworkPolyfills
    {
        extension(ValueTask)
        {
            public static ValueTask<TResult> FromResult<TResult>(TResult result) => new(result);
        }

        extension(System.IO.Path)
        {
            /// <summary>
            /// A drive with a separator or a UNC share on Windows; a path from '/' on Unix.
            /// </summary>
            public static bool IsPathFullyQualified(string path)
            {
                ArgumentNullException.ThrowIfNull(path);
                if (System.IO.Path.DirectorySeparatorChar == '/') return path.StartsWith("/", StringComparison.Ordinal);
                static bool IsSeparator(char c) => c is '\\' or '/';
                if (path.Length >= 2 && IsSeparator(path[0]) && IsSeparator(path[1])) return true;
                return path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && IsSeparator(path[2]);
            }
        }
    }
}

namespace System.Collections.Generic
{
    internal sealed class ReferenceEqualityComparer : IEqualityComparer<object?>, System.Collections.IEqualityComparer
    {
        private ReferenceEqualityComparer()
        {
        }

        public static ReferenceEqualityComparer Instance { get; } = new();

        public new bool Equals(object? x, object? y) => ReferenceEquals(x, y);

        public int GetHashCode(object? obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
