using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.ArcGISNative
{
    /// <summary>Bounded, project-scoped bridge references.</summary>
    public sealed class ArcGisBridgeReferences
    {
        /// <summary>Default retained references per loaded project.</summary>
        public const int DefaultCapacity = 4096;
        private readonly int _capacity;
        private object? _project;
        /// <summary>
        /// Every key here has exactly one node in _recent, and every value in _identities is a key
        /// here whose entry carries that identity.
        /// </summary>
        private readonly Dictionary<string, (object Owner, object Value, string? Identity, LinkedListNode<string> Recent)> _items = new(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _identities = new(StringComparer.Ordinal);
        private readonly LinkedList<string> _recent = new();

        /// <param name="capacity">Positive per-project bound; least-recently-used references are evicted.</param>
        public ArcGisBridgeReferences(int capacity = DefaultCapacity)
        {
            if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
            _capacity = capacity;
        }
        /// <summary>Selects the loaded project that owns the next bridge access, invalidating references for any other project.</summary>
        public void UseProject(object project) { if (!ReferenceEquals(_project, project)) { Clear(); _project = project; } }
        /// <summary>Issues retained, least-recently-used evictable references, or replaces the value for one stable identity.</summary>
        public string Issue(object owner, object value, string? identity = null)
        {
            // A known identity keeps its reference but takes the new owner and value, so holders
            // of that reference resolve to the replacement.
            if (identity is not null && _identities.TryGetValue(identity, out var retained)) { var item = _items[retained]; _items[retained] = (owner, value, item.Identity, item.Recent); Touch(item.Recent); return retained; }
            string reference;
            // The same owner and value, compared by reference, reuse the existing reference. This
            // scan is linear in the number of retained items.
            foreach (var (existing, item) in _items) if (ReferenceEquals(item.Owner, owner) && ReferenceEquals(item.Value, value)) { Touch(item.Recent); return existing; }
            // Evicting before adding keeps the count at or below capacity.
            if (_items.Count == _capacity)
            {
                var oldest = _recent.First!;
                // The first node is the least recently used. Its identity mapping is dropped too,
                // so that identity later gets a fresh reference.
                var evicted = _items[oldest.Value]; _items.Remove(oldest.Value); _recent.RemoveFirst(); if (evicted.Identity is not null) _identities.Remove(evicted.Identity);
            }
            // The "N" format writes the Guid as 32 hex digits without hyphens.
            reference = $"gis_{Guid.NewGuid():N}"; _items.Add(reference, (owner, value, identity, _recent.AddLast(reference))); if (identity is not null) _identities.Add(identity, reference); return reference;
        }
        /// <summary>Resolves a reference to its owner and native object; unknown references require rediscovery.</summary>
        public (object Owner, object Value) Resolve(string reference) { if (!_items.TryGetValue(reference, out var item)) throw new ArcGisBridgeException("resolution", "unknownReference", $"Unknown or expired GIS reference: {reference}. Rediscover the target."); Touch(item.Recent); return (item.Owner, item.Value); }
        /// <summary>
        /// True only while the owner is still loaded and the target is the owner itself or one of
        /// its members, all compared by reference.
        /// </summary>
        internal static bool IsCurrentTarget<T>(T owner, object target, IEnumerable<T> loadedOwners, Func<T, IEnumerable<object>> members) where T : class
            => loadedOwners.Any(candidate => ReferenceEquals(candidate, owner)) && (ReferenceEquals(owner, target) || members(owner).Any(candidate => candidate == target));
        /// <summary>
        /// The end of the list holds the most recently used reference.
        /// </summary>
        private void Touch(LinkedListNode<string> node) { _recent.Remove(node); _recent.AddLast(node); }

        /// <summary>Drops all retained bridge references.</summary>
        public void Clear() { _items.Clear(); _identities.Clear(); _recent.Clear(); _project = null; }
    }
}
