/*
 * Immutable positional records with value equality: a coordinate reference made of an integer Wkid
 * and five strings, and a two-dimensional X/Y point.
 */
namespace CyneTra.AquaView.Contracts.HostViewer
{
    public sealed record AquaViewMapDisplayCoordinateReference(
        int Wkid,
        string Source,
        string HorizontalUnit,
        string VerticalUnit,
        string DatumStatus,
        string TransformProvenance);

    public sealed record AquaViewMapDisplayPoint2D(
        double X,
        double Y);
}
