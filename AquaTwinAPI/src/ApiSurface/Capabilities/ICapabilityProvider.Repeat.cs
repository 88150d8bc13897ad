/*
 * Supplies a read-only list of capability descriptions through one method.
 */
namespace AquaTwinAPI.ApiSurface.Capabilities;

public interface ICapabilityProvider
{
    IReadOnlyList<CapabilityInfo> GetCapabilities();
}
