/*
 * Notified when an asset analysis action completes, and returns a string.
 */
namespace AquaTwinAPI.Domain.SecondaryData;

public interface IAssetAnalysisActionObserver
{
    string OnActionCompleted(AssetAnalysisDirectActionPreview preview, object details);
}
