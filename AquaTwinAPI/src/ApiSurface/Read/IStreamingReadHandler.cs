/*
 * Declares a handler that opens rows for a ReadRequest as a ReadResult.
 */
namespace AquaTwinAPI.ApiSurface.Read;

public interface IStreamingReadHandler
{
    ReadResult OpenRows(ReadRequest request);
}
