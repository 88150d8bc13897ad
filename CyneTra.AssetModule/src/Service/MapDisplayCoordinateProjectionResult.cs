/*
 * Immutable records that pair a list of X/Y points with a render WKID and descriptive text for
 * source, horizontal unit, datum status and optional transform provenance.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

namespace CyneTra.AssetModule.Service;

public sealed record MapDisplayCoordinatePoint(double X, double Y);

public sealed record MapDisplayCoordinateProjectionResult(
    int RenderWkid,
    string Source,
    string HorizontalUnit,
    string DatumStatus,
    string? TransformProvenance,
    IReadOnlyList<MapDisplayCoordinatePoint> Coordinates);
