using System.Collections.Generic;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// ArcGIS Pro feature layer discovered in the active map through the host.
/// </summary>
/// <param name="Name">Display name (MapMember.Name).</param>
/// <param name="FeatureClassName">Underlying FC / table name (e.g. PIPES, MANHOLES).</param>
/// <param name="GeometryType">Esri geometry type (esriGeometryPolyline, esriGeometryPoint, etc.).</param>
/// <param name="ObjectIdField">Name of the OID field (typically OBJECTID or FID).</param>
/// <param name="Visible">Layer visibility state.</param>
/// <param name="Readable">True when the host can open a cursor on this layer.</param>
/// <param name="Source">Data source path.</param>
/// <param name="FeatureCount">Feature count when requested; null otherwise.</param>
/// <param name="Fields">All field names and types.</param>
/// <param name="Error">Per-layer cursor error when Readable is false.</param>
internal sealed record ArcGisFeatureLayerInfo(
    string? Name,
    string? FeatureClassName,
    string? GeometryType,
    string? ObjectIdField,
    bool Visible,
    bool Readable,
    string? Source,
    long? FeatureCount,
    IReadOnlyList<ArcGisFeatureLayerFieldInfo> Fields,
    string? Error);

/// <summary>
/// Named field discovered on an ArcGIS Pro feature layer class.
/// </summary>
/// <param name="Name">Field name as it appears in the feature class.</param>
/// <param name="FieldType">ArcGIS field type string (e.g. esriFieldTypeOID, esriFieldTypeString,
/// esriFieldTypeDouble, esriFieldTypeInteger, esriFieldTypeSmallInteger, esriFieldTypeGUID).</param>
internal sealed record ArcGisFeatureLayerFieldInfo(string? Name, string? FieldType);

/// <summary>
/// Feature layer inventory discovered from the running ArcGIS Pro active map.
/// </summary>
/// <param name="Ready">True when an active map was found and layers were enumerated.</param>
/// <param name="MapName">Name of the active ArcGIS Pro map, or null when unavailable.</param>
/// <param name="Count">Number of layers reported.</param>
/// <param name="Layers">Feature layer metadata ordered by the host read path.</param>
internal sealed record ArcGisFeatureLayerRegistryPayload(
    bool Ready,
    string? MapName,
    int Count,
    IReadOnlyList<ArcGisFeatureLayerInfo> Layers);
