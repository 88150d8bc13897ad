/*
 * Two async reads keyed by a NetworkGeometryRequest: one returns the network geometry as GeoJSON
 * text, the other an identity for its source; both take a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.AssetModule.Service
{
    public interface INetworkGeometrySource
    {
        Task<string> ReadGeoJsonAsync(NetworkGeometryRequest request, CancellationToken cancellationToken);
    }

    public interface INetworkGeometrySourceIdentityProvider
    {
        Task<NetworkGeometrySourceIdentity> ReadSourceIdentityAsync(NetworkGeometryRequest request, CancellationToken cancellationToken);
    }
}
