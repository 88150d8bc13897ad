/*
 * Asynchronous terrain preparation that returns a read result; cancellation defaults to none.
 */
namespace AquaTwinAPI.Clients.AquaView;

public interface IAquaViewTerrainPreparer
{
    Task<AquaViewReadResult> PrepareTerrainAsync(AquaViewReadRequest request, CancellationToken cancellationToken = default);
}
