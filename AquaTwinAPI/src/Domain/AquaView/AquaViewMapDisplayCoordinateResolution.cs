/*
 * Immutable record pairing a list of model assets with one coordinate reference.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed record AquaViewMapDisplayCoordinateResolution(
    IReadOnlyList<AquaViewMapDisplayModelAsset> Assets,
    AquaViewMapDisplayCoordinateReference CoordinateReference);
