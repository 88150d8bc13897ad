/*
 * Names the four outcome strings a read can report, and declares a handler that says whether it
 * serves a capability id before reading it.
 */
namespace AquaTwinAPI.ApiSurface.Read;

public static class ReadOutcome
{
    public const string Success = "success";
    public const string NotReady = "notReady";
    public const string NotSupported = "notSupported";
    public const string InvalidRequest = "invalidRequest";
}

public interface IReadHandler
{
    bool CanHandle(string capabilityId);

    ReadResult Read(ReadRequest request);
}
