/*
 * Exception for an asset analysis request whose arguments were rejected; it carries only a
 * message.
 */
namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class AssetAnalysisInvalidRequestException : Exception
{
    public AssetAnalysisInvalidRequestException(string message)
        : base(message)
    {
    }
}
