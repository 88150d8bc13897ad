/*
 * Issues preview confirmation tokens bound to a capability, its JSON arguments, a target
 * fingerprint and a lifetime, and consumes them against the same values.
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
