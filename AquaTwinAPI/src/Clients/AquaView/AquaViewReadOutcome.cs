/*
 * Outcome strings for AquaView reads, spelled identically to ReadOutcome, so a string comparison
 * matches across both.
 */
using System.Text.Json;

namespace AquaTwinAPI.Clients.AquaView;

public static class AquaViewReadOutcome
{
    public const string Success = "success";
    public const string NotReady = "notReady";
    public const string NotSupported = "notSupported";
    public const string InvalidRequest = "invalidRequest";
}
