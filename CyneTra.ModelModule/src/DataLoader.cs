using ArcGIS.Core.Geometry;

namespace CyneTra.ModelModule;

/// <summary>
/// Loads a 2D model's mesh output for AquaView. A loader is made for a model (optionally one
/// scenario run and its output file) and is told the map's spatial reference before anything
/// is projected to longitude/latitude. Initialize then takes the 2D area's mesh records; the
/// results are read from the 2D output binary the engine writes beside the run's output file
/// (header: period and mesh counts; per period an 8-byte date and nine floats a mesh; after the
/// last period four floats a mesh of maxima, the second being the max depth).
/// </summary>
public sealed partial class DataLoader
{
    private SpatialReference? _mapSpatialReference;

    public DataLoader(string modelPath)
        : this(modelPath, string.Empty, string.Empty)
    {
    }

    public DataLoader(string modelPath, string scenarioName, string sourceOutputFilePath)
    {
        ModelPath = modelPath ?? string.Empty;
        ScenarioName = scenarioName ?? string.Empty;
        SourceOutputFilePath = sourceOutputFilePath ?? string.Empty;
    }

    public string ModelPath { get; }
    public string ScenarioName { get; }
    public string SourceOutputFilePath { get; }

    public SpatialReference? GetMapSpatialReference() => _mapSpatialReference;

    public void SetMapSpatialReference(SpatialReference spatialReference)
    {
        _mapSpatialReference = spatialReference ?? throw new ArgumentNullException(nameof(spatialReference));
    }

    /// <summary>False when the text is blank or no spatial reference can be built from it.</summary>
    public bool TrySetMapSpatialReferenceFromWkt(string wkt)
    {
        if (string.IsNullOrWhiteSpace(wkt)) return false;
        try
        {
            _mapSpatialReference = SpatialReferenceBuilder.CreateSpatialReference(wkt);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>False when the WKID is not positive or no spatial reference can be built from it.</summary>
    public bool TrySetMapSpatialReferenceFromWkid(int wkid)
    {
        if (wkid <= 0) return false;
        try
        {
            _mapSpatialReference = SpatialReferenceBuilder.CreateSpatialReference(wkid);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Projects a map coordinate to { longitude, latitude }. Without a map spatial reference, or
    /// when it is already geographic, the coordinate is returned as it is.
    /// </summary>
    public double[] ProjectCoordinateToLngLat(double x, double y)
    {
        if (_mapSpatialReference is null || _mapSpatialReference.IsGeographic)
            return new[] { x, y };
        var projected = (MapPoint)GeometryEngine.Instance.Project(
            MapPointBuilderEx.CreateMapPoint(x, y, _mapSpatialReference), SpatialReferences.WGS84);
        return new[] { projected.X, projected.Y };
    }
}
