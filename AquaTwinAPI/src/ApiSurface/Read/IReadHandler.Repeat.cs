/*
 * CanHandle tells whether a capability id is served; Read performs the read.
 */
namespace AquaTwinAPI.ApiSurface.Read;

public interface IReadHandler
{
    bool CanHandle(string capabilityId);

    ReadResult Read(ReadRequest request);
}
