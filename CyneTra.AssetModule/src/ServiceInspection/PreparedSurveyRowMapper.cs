namespace CyneTra.AssetModule.ServiceInspection;

/// <summary>
/// Reusable mapping helper between ArcGIS row fields and an assigned result object.
/// This helper intentionally contains field/property copying only and no service-request business logic.
/// </summary>
/// <typeparam name="T">Target object type.</typeparam>
public sealed class PreparedSurveyRowMapper<T>
    where T : class
{
    private readonly MappingEntry[] _entries;
    private readonly Dictionary<string, MappingEntry> _entriesByTarget;

    /// <summary>
    /// Initializes a mapper for a configured target-property-to-source-field mapping.
    /// </summary>
    /// <param name="mappings">Target property name keyed to ArcGIS source field name.</param>
    public PreparedSurveyRowMapper(IReadOnlyDictionary<string, string>? mappings)
    {
        // Only writable public instance properties can be targets. Names match case-insensitively.
        var properties = typeof(T)
            .GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
            .Where(property => property.CanWrite)
            .ToDictionary(property => property.Name, StringComparer.OrdinalIgnoreCase);

        // A null mapping gives an empty mapper. Pairs with a blank key or field name, or naming no
        // writable property, are dropped without notice.
        _entries = mappings?
            .Where(mapping =>
                !string.IsNullOrWhiteSpace(mapping.Key) &&
                !string.IsNullOrWhiteSpace(mapping.Value) &&
                properties.ContainsKey(mapping.Key))
            .Select(mapping => new MappingEntry(properties[mapping.Key], mapping.Value))
            .ToArray()
            ?? Array.Empty<MappingEntry>();
        // ToDictionary throws if two mapping keys resolve to the same property. For example,
        // "Name" and "name" both match property Name because the lookup ignores case.
        _entriesByTarget = _entries.ToDictionary(
            entry => entry.TargetPropertyName,
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Number of valid configured mappings found on the target type.
    /// </summary>
    public int MappingCount => _entries.Length;

    /// <summary>
    /// Assigns the configured target property from the matching row field.
    /// </summary>
    public bool TryMapRequired(ArcGIS.Core.Data.Row row, T target, string targetPropertyName)
    {
        // False covers an unmapped name, a missing field, a null value and a failed conversion
        // alike.
        return row is not null &&
               target is not null &&
               _entriesByTarget.TryGetValue(targetPropertyName, out var entry) &&
               entry.TrySetFromRow(row, target) == MappingResult.Success;
    }

    /// <summary>
    /// Assigns all configured fields except optional excluded target properties.
    /// Returns the number of non-null values that could not be converted to their target type.
    /// </summary>
    public int MapRemaining(
        ArcGIS.Core.Data.Row row,
        T target,
        string? excludedTarget1 = null,
        string? excludedTarget2 = null)
    {
        if (row is null || target is null)
            return 0;

        var conversionFailures = 0;
        foreach (var entry in _entries)
        {
            // A null exclusion never matches, because TargetPropertyName is never null.
            if (string.Equals(entry.TargetPropertyName, excludedTarget1, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(entry.TargetPropertyName, excludedTarget2, StringComparison.OrdinalIgnoreCase))
                continue;

            // Only conversion failures are counted. Missing fields and null values are skipped
            // silently.
            if (entry.TrySetFromRow(row, target) == MappingResult.ConversionFailed)
                conversionFailures++;
        }

        return conversionFailures;
    }

    /// <summary>
    /// Assigns one already-read source value into a configured target property.
    /// This is used by rules that need normalized source-value derivation before assignment.
    /// </summary>
    /// <param name="target">Target object.</param>
    /// <param name="targetPropertyName">Target property name.</param>
    /// <param name="sourceValue">Source value after any rule-specific normalization.</param>
    /// <returns><c>true</c> when the value was assigned; otherwise <c>false</c>.</returns>
    public bool TryMapValue(
        T target,
        string targetPropertyName,
        object? sourceValue)
    {
        return target is not null &&
               _entriesByTarget.TryGetValue(targetPropertyName, out var entry) &&
               entry.TrySetValue(target, sourceValue) == MappingResult.Success;
    }

    private sealed class MappingEntry
    {
        private readonly Type _targetType;
        private readonly string _sourceFieldName;
        private readonly Action<T, object?> _setter;
        /// <summary>
        /// int.MinValue marks the field index as not yet resolved. It is looked up on the first row
        /// and then reused for every later row, including -1 for a missing field. All rows given to
        /// one mapper therefore need the same field layout.
        /// </summary>
        private int _sourceFieldIndex = int.MinValue;

        public MappingEntry(System.Reflection.PropertyInfo property, string sourceFieldName)
        {
            TargetPropertyName = property.Name;
            _targetType = property.PropertyType;
            _sourceFieldName = sourceFieldName;
            _setter = CreateSetter(property);
        }

        public string TargetPropertyName { get; }

        public MappingResult TrySetFromRow(ArcGIS.Core.Data.Row row, T target)
        {
            if (_sourceFieldIndex == int.MinValue)
                _sourceFieldIndex = row.FindField(_sourceFieldName);

            if (_sourceFieldIndex < 0)
                return MappingResult.NoValue;

            var sourceValue = row[_sourceFieldIndex];
            return TrySetValue(target, sourceValue);
        }

        public MappingResult TrySetValue(T target, object? sourceValue)
        {
            // Null and DBNull leave the property at its current value and do not count as
            // conversion failures.
            if (sourceValue is null || sourceValue is DBNull)
                return MappingResult.NoValue;

            if (!MappedValueConverter.TryConvert(sourceValue, _targetType, out var convertedValue))
                return MappingResult.ConversionFailed;

            _setter(target, convertedValue);
            return MappingResult.Success;
        }

        private static Action<T, object?> CreateSetter(System.Reflection.PropertyInfo property)
        {
            var targetParameter = System.Linq.Expressions.Expression.Parameter(typeof(T), "target");
            var valueParameter = System.Linq.Expressions.Expression.Parameter(typeof(object), "value");

            var assign = System.Linq.Expressions.Expression.Assign(
                System.Linq.Expressions.Expression.Property(targetParameter, property),
                System.Linq.Expressions.Expression.Convert(valueParameter, property.PropertyType));

            // Compiled once per entry so that each row is assigned without reflection.
            return System.Linq.Expressions.Expression
                .Lambda<Action<T, object?>>(assign, targetParameter, valueParameter)
                .Compile();
        }
    }

    private enum MappingResult
    {
        Success,
        NoValue,
        ConversionFailed
    }
}
