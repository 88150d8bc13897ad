/*
 * Gathers statistics over map display layers and supports the read engine with small helper types.
 * StatisticsAccumulator folds each layer's values into valid and missing counts and a min/max
 * range in contract units. In natural-breaks mode it also keeps a sample of numbers; otherwise it
 * counts unique values. It passes these to FinalizeStatistics, which builds a StatisticsCore.
 */
using System.Collections.Concurrent;
using System.Buffers;
using System.Buffers.Binary;
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    private sealed record StatisticsCore(AquaViewMapDisplayUnit Unit, long ValidCount, long MissingCount, double? Minimum, double? Maximum, IReadOnlyList<AquaViewMapDisplayClassBreak> Classes, IReadOnlyList<AquaViewMapDisplayUniqueValue> UniqueValues, bool UniqueValuesOverflow);

    private sealed class StatisticsAccumulator(bool useMagnitude, string method)
    {
        private const int NaturalBreakSampleLimit = 8192;
        private readonly bool _useMagnitude = useMagnitude;
        /// <summary>
        /// Natural-breaks mode is chosen only on an exact match, and in that mode unique values are
        /// not counted.
        /// </summary>
        private readonly bool _naturalBreaks = method == "natural-breaks";
        private long _validCount;
        private long _numericCount;
        private long _missingCount;
        private double? _minimum;
        private double? _maximum;
        private AquaViewMapDisplayUnit? _unit;
        private readonly List<double> _values = [];
        private readonly Dictionary<string, TypedUniqueCount> _unique = new(StringComparer.Ordinal);
        /// <summary>
        /// The fixed seed makes the sample repeat for the same values in the same order.
        /// </summary>
        private readonly Random _sampleRandom = new(1729);

        internal void Add(AquaViewMapDisplayLayerValues layer)
        {
            // The first layer supplies the reported unit, but each value is still converted with
            // its own layer's unit, so values from different layers stay comparable.
            _unit ??= layer.Unit;
            for (var index = 0; index < layer.Values.Count; index++)
            {
                var value = layer.Values[index];
                // The numeric value stands in when TypedValues is absent or shorter than Values.
                var typed = layer.TypedValues is not null && index < layer.TypedValues.Count ? layer.TypedValues[index] : value;
                // ValueStates is indexed alongside Values, so it must be at least as long.
                if (layer.ValueStates[index] != "valid" || typed is null) { _missingCount++; continue; }
                object valueKey = typed;
                if (value is { } numberValue && double.IsFinite(numberValue))
                {
                    // Example: value 25 with offset 5 and scale 2 gives (25 − 5) / 2 = 10.
                    var contractValue = (numberValue - layer.Unit.OffsetToContract) / layer.Unit.ScaleToContract;
                    if (_useMagnitude) contractValue = Math.Abs(contractValue);
                    _minimum = _minimum is null ? contractValue : Math.Min(_minimum.Value, contractValue);
                    _maximum = _maximum is null ? contractValue : Math.Max(_maximum.Value, contractValue);
                    if (_naturalBreaks)
                    {
                        _numericCount++;
                        if (_values.Count < NaturalBreakSampleLimit) _values.Add(contractValue);
                        else
                        {
                            // This is reservoir sampling: the n-th number replaces a random slot
                            // with probability 8192/n, so every number seen has an equal chance to
                            // stay.
                            var replace = _sampleRandom.NextInt64(_numericCount);
                            if (replace < NaturalBreakSampleLimit) _values[(int)replace] = contractValue;
                        }
                    }
                    valueKey = contractValue;
                }
                _validCount++;
                // New keys stop being added once the count passes UniqueValueLimit, so the map
                // holds at most UniqueValueLimit + 1 keys, and after that existing keys stop
                // counting too.
                if (!_naturalBreaks && _unique.Count <= UniqueValueLimit)
                { var key = TypedValueKey(valueKey); _unique[key] = _unique.TryGetValue(key, out var existing) ? existing with { Count = existing.Count + 1 } : new TypedUniqueCount(valueKey, 1); }
            }
        }

        /// <summary>
        /// Add must have run at least once so that _unit is set.
        /// </summary>
        internal StatisticsCore Finalize(string method, int classCount)
            => FinalizeStatistics(_values, _unique, _validCount, _missingCount, _unit!, _minimum, _maximum, method, classCount);
    }

    private sealed record TypedUniqueCount(object Value, int Count);

    /// <summary>
    /// A null asset key hashes like an empty string.
    /// </summary>
    private sealed class LayerRequestComparer : IEqualityComparer<(int RunIndex, string AssetKey)>
    { public bool Equals((int RunIndex, string AssetKey) x, (int RunIndex, string AssetKey) y) => x.RunIndex == y.RunIndex && string.Equals(x.AssetKey, y.AssetKey, StringComparison.Ordinal); public int GetHashCode((int RunIndex, string AssetKey) obj) => HashCode.Combine(obj.RunIndex, StringComparer.Ordinal.GetHashCode(obj.AssetKey ?? string.Empty)); }

    private sealed record ResolvedMapDisplayAsset(string AssetKey, AquaViewMapDisplayModelAsset Source);

    private sealed record MapDisplayValue(double? Value, string State);
}
