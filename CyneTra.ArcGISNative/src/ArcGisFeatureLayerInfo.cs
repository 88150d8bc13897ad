/*
 * Immutable records describing a feature layer and its fields; FeatureCount and Error are
 * nullable, allowing an absent count or a read error to be reported.
 */
using System.Collections.Generic;

namespace CyneTra.ArcGISNative;

public sealed record ArcGisFeatureLayerInfo(
    string Name,
    string FeatureClassName,
    string GeometryType,
    string ObjectIdField,
    bool Visible,
    bool Readable,
    string Source,
    long? FeatureCount,
    IReadOnlyList<ArcGisFeatureLayerFieldInfo> Fields,
    string? Error);

public sealed record ArcGisFeatureLayerFieldInfo(string Name, string FieldType);
