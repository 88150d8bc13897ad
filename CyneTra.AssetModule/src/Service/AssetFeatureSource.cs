/*
 * Declares the records that describe asset feature fields, queries and their results, plus a
 * factory that returns one of two IAssetFeatureSource implementations. One is built with no
 * arguments; the other takes an optional path to a model geodatabase.
 */
using System.IO.Compression;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core;

namespace CyneTra.AssetModule.Service;

public sealed record AssetFeatureField(
    string Name,
    string AliasName,
    bool IsGeometry);

public sealed record AssetFeatureQuery(
    string LayerName,
    string WhereClause,
    IReadOnlyList<string> Fields,
    int Offset,
    int Limit);

public sealed class AssetFeatureSchemaResult
{
    public bool Ready { get; init; }
    public string Reason { get; init; }
    /// <summary>
    /// Starts as an empty array, so a result built without setting Fields yields no fields rather
    /// than null.
    /// </summary>
    public IReadOnlyList<AssetFeatureField> Fields { get; init; } = Array.Empty<AssetFeatureField>();
}

public sealed class AssetFeatureQueryResult
{
    public bool Ready { get; init; }
    public string Reason { get; init; }
    public bool Truncated { get; init; }
    /// <summary>
    /// Rows and Provenance start as empty lists, so callers can add to them or enumerate them
    /// without a null check.
    /// </summary>
    public List<IReadOnlyDictionary<string, object>> Rows { get; init; } = new();
    public List<AssetDataProvenance> Provenance { get; init; } = new();
}

public static class AssetFeatureSourceFactory
{
    public static IAssetFeatureSource CreateArcGis()
        => new LayerWrapperAssetFeatureSource();

    public static IAssetFeatureSource CreateStandaloneFileGdb(string modelGdbPath = "")
        => new GdalFileGdbAssetFeatureSource(modelGdbPath);
}
