/*
 * Lists the outcome strings an AquaView read can report, with the same four values as ReadOutcome.
 * Also declares an asynchronous, cancellable terrain preparation that returns an
 * AquaViewReadResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AquaTwinAPI.Clients.AquaView;

public static class AquaViewReadOutcome
{
    public const string Success = "success";
    public const string NotReady = "notReady";
    public const string NotSupported = "notSupported";
    public const string InvalidRequest = "invalidRequest";
}

public interface IAquaViewTerrainPreparer
{
    Task<AquaViewReadResult> PrepareTerrainAsync(
        AquaViewReadRequest request,
        CancellationToken cancellationToken = default);
}
