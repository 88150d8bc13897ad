/*
 * Read outcome codes as strings, with the same values as the host interaction and AquaView outcome
 * classes.
 */
namespace AquaTwinAPI.ApiSurface.Read;

public static class ReadOutcome
{
    public const string Success = "success";
    public const string NotReady = "notReady";
    public const string NotSupported = "notSupported";
    public const string InvalidRequest = "invalidRequest";
}
