/*
 * Exception carrying the message of an asset analysis request that is rejected as invalid.
 */
namespace AquaTwinAPI.Domain.SecondaryData;

public sealed class AssetAnalysisInvalidRequestException : System.Exception
{
    public AssetAnalysisInvalidRequestException(string message)
        : base(message)
    {
    }
}
