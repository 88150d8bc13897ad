/*
 * Single entry point that turns a read request into a read result.
 */
namespace AquaTwinAPI.ApiSurface.Read;

public interface IReadGateway
{
    ReadResult Read(ReadRequest request);
}
