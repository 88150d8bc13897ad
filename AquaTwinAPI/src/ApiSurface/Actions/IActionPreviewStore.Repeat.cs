/*
 * Issues preview tokens tied to a capability id, JSON arguments, a target fingerprint and a
 * lifetime; Consume receives the token string together with those values.
 */
using System.Text.Json;

namespace AquaTwinAPI.ApiSurface.Actions;

public interface IActionPreviewStore
{
    ActionPreviewToken Issue(
        string capabilityId,
        JsonElement arguments,
        string targetFingerprint,
        TimeSpan ttl);

    ActionPreviewTokenConsumption Consume(
        string capabilityId,
        string confirmationToken,
        JsonElement arguments,
        string targetFingerprint);
}
