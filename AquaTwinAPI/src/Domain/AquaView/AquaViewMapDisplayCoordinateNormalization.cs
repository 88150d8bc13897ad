/*
 * Immutable record holding a coordinate list with its RenderWkid and source, unit, datum and
 * transform strings.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed record AquaViewMapDisplayCoordinateNormalization(
    int RenderWkid,
    string Source,
    string HorizontalUnit,
    string DatumStatus,
    string TransformProvenance,
    IReadOnlyList<AquaViewMapDisplayPoint2D> Coordinates);
