/*
 * Contract for reading a wall source geometry payload from 2D model info using a data loader.
 */
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule;

public interface IAquaViewWallGeometrySource
{
    AquaViewWallSourceGeometryPayload ReadWallSourceGeometry(TwoDModelInfo modelInfo, DataLoader loader);
}
