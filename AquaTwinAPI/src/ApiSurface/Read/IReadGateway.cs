/*
 * Declares one entry point that turns a ReadRequest into a ReadResult.
 */
namespace AquaTwinAPI.ApiSurface.Read;

public interface IReadGateway
{
    ReadResult Read(ReadRequest request);
}
