/*
 * Request for asset registry status, optionally including a limited sample.
 */
namespace CyneTra.AssetModule.Service
{
    public sealed record AssetRegistryStatusRequest(
        string AssetDomain,
        bool IncludeSample = false,
        int SampleLimit = 1);
}
