// Stands in for System.Collections.Generic.IReadOnlySet<T>, which net48 lacks and no served package
// backports. A read-only view over a set; HashSet<T> converts to it, as it implements the
// interface on newer runtimes.
using System.Collections;

namespace System.Collections.Generic;

public sealed class IReadOnlySet<T> : IReadOnlyCollection<T>
{
    private readonly ISet<T> _set;

    private IReadOnlySet(ISet<T> set) => _set = set;

    public int Count => _set.Count;

    public bool Contains(T item) => _set.Contains(item);

    public IEnumerator<T> GetEnumerator() => _set.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _set.GetEnumerator();

    public static implicit operator IReadOnlySet<T>?(HashSet<T>? set) => set is null ? null : new(set);

    public static implicit operator IReadOnlySet<T>?(SortedSet<T>? set) => set is null ? null : new(set);
}
