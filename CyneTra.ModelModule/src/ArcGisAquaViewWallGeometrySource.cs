/*
 * Adapts the wall geometry source interface to AquaViewWallGeometryReader, passing the loader's
 * map spatial reference as the reference in which area outline points are built.
 */
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Core.Info;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;

namespace CyneTra.ModelModule
{
    public sealed class ArcGisAquaViewWallGeometrySource : IAquaViewWallGeometrySource
    {
        public AquaViewWallSourceGeometryPayload ReadWallSourceGeometry(TwoDModelInfo modelInfo, DataLoader loader)
        {
            return AquaViewWallGeometryReader.ReadWallSourceGeometry(
                modelInfo,
                loader.GetMapSpatialReference());
        }
    }
}
