/*
 * Declares request and result contracts for asset data: a primary service for registry status,
 * property metadata, attributes, aggregates, digital twin properties and rows, and profiles; a
 * reference data service; and a secondary data service. Each method takes one request object and
 * returns one matching result type.
 */
namespace CyneTra.AssetModule.Service
{
    public interface IAssetDataService
    {
        AssetRegistryStatusResult GetRegistryStatus(AssetRegistryStatusRequest request);
        AssetPropertyMetadataResult GetPropertyMetadata(AssetPropertyMetadataRequest request);
        AssetAttributesResult GetAttributes(AssetAttributesRequest request);
        /// <summary>
        /// The Query variants reuse the request and result types of their plain counterparts as
        /// separate entry points.
        /// </summary>
        AssetAttributesResult GetQueryAttributes(AssetAttributesRequest request);
        AssetAggregateResult GetAggregate(AssetAggregateRequest request);
        AssetDigitalTwinPropertiesResult GetDigitalTwinProperties(AssetDigitalTwinPropertiesRequest request);
        AssetDigitalTwinRowsResult GetDigitalTwinRows(AssetDigitalTwinRowsRequest request);
        AssetDigitalTwinRowsResult GetQueryDigitalTwinRows(AssetDigitalTwinRowsRequest request);
        AssetProfileResult GetProfile(AssetProfileRequest request);
    }

    /// <summary>
    /// Reference data is offered as registry, metadata and rows lookups, each with its own request
    /// type.
    /// </summary>
    public interface IAssetReferenceDataService
    {
        AssetReferenceRegistryResult GetReferenceRegistry(AssetReferenceRegistryRequest request);
        AssetReferenceMetadataResult GetReferenceMetadata(AssetReferenceMetadataRequest request);
        AssetReferenceRowsResult GetReferenceRows(AssetReferenceRowsRequest request);
    }

    /// <summary>
    /// Secondary data adds a query rows variant and an aggregate to the same registry, metadata and
    /// rows shape.
    /// </summary>
    public interface IAssetSecondaryDataService
    {
        AssetSecondaryRegistryResult GetSecondaryRegistry(AssetSecondaryRegistryRequest request);
        AssetSecondaryMetadataResult GetSecondaryMetadata(AssetSecondaryMetadataRequest request);
        AssetSecondaryRowsResult GetSecondaryRows(AssetSecondaryRowsRequest request);
        AssetSecondaryRowsResult GetQuerySecondaryRows(AssetSecondaryRowsRequest request);
        AssetSecondaryAggregateResult GetSecondaryAggregate(AssetSecondaryAggregateRequest request);
    }
}
