/*
 * Finds which column of a layer's or field list's fields holds the configured pipe ID field, and
 * returns its position and trimmed name. Both Resolve overloads reduce their input to a sequence
 * of names and pass it to ResolveNames. ResolveNames does the matching and throws
 * InvalidOperationException when the configured name is blank, not found or matched more than
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;

namespace CyneTra.AssetModule;

public readonly record struct ArcGisLayerFieldIdentity(int Index, string Name);

public static class ArcGisLayerFieldIdentityResolver
{
    public static ArcGisLayerFieldIdentity Resolve(FeatureLayer layer, string configuredFieldName)
    {
        ArgumentNullException.ThrowIfNull(layer);
        return ResolveNames(
            layer.GetFieldDescriptions().Select(static field => field.Name),
            configuredFieldName);
    }

    public static ArcGisLayerFieldIdentity Resolve(IReadOnlyList<Field> fields, string configuredFieldName)
    {
        ArgumentNullException.ThrowIfNull(fields);
        return ResolveNames(fields.Select(static field => field.Name), configuredFieldName);
    }

    public static ArcGisLayerFieldIdentity ResolveNames(
        IEnumerable<string> fieldNames,
        string configuredFieldName)
    {
        ArgumentNullException.ThrowIfNull(fieldNames);
        if (string.IsNullOrWhiteSpace(configuredFieldName))
            throw new InvalidOperationException("Pipe ID field is empty.");

        var normalizedConfiguredName = configuredFieldName.Trim();
        var qualifiedSuffix = "." + normalizedConfiguredName;
        // Index is the position in the full name sequence, counted before filtering. Names match
        // ignoring case, either exactly or as a dotted suffix, so "PipeID" matches
        // "dbo.Pipes.PipeID". A null name becomes empty and never matches.
        var matches = fieldNames
            .Select((fieldName, index) => new { Name = fieldName?.Trim() ?? string.Empty, Index = index })
            .Where(candidate =>
                candidate.Name.Equals(normalizedConfiguredName, StringComparison.OrdinalIgnoreCase) ||
                candidate.Name.EndsWith(qualifiedSuffix, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        if (matches.Length is < 1)
            throw new InvalidOperationException($"Could not find pipe ID field '{normalizedConfiguredName}'.");
        // For example, "A.PipeID" and "B.PipeID" both match "PipeID", but configuring "A.PipeID"
        // matches only the first.
        if (matches.Length is > 1)
        {
            throw new InvalidOperationException(
                $"Pipe ID field '{normalizedConfiguredName}' is ambiguous in the pipe layer. Configure its qualified field name.");
        }

        return new ArcGisLayerFieldIdentity(matches[0].Index, matches[0].Name);
    }
}
