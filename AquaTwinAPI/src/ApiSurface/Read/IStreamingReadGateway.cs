/*
 * Declares one entry point that opens rows for a ReadRequest as a ReadResult.
 */
namespace AquaTwinAPI.ApiSurface.Read;

public interface IStreamingReadGateway
{
    ReadResult OpenRows(ReadRequest request);
}
