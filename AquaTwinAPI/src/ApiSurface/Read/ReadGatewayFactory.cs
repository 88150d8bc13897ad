/*
 * Builds read gateways for the ArcGIS and standalone hosts by wiring a primary asset data service
 * and a secondary data router into a fixed set of portable handlers. Create builds two gateways.
 * The inner one holds only the portable handlers and is given to DataExportReadHandler. The outer
 * one lists the export handler first, then the portable handlers, then any host handlers. Because
 * a gateway routes to the first handler that accepts an ID, host handlers are reached only for IDs
 * no earlier handler claims, and exports read through a gateway that contains neither host
 * handlers nor the export handler itself.
 */
using AquaTwinAPI.Domain.AssetQuery;
using AquaTwinAPI.Domain.ExportData;
using AquaTwinAPI.Domain.PrimaryData;
using AquaTwinAPI.Domain.ReferenceData;
using AquaTwinAPI.Domain.SavedItems;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.ApiSurface.Read;

public static class ReadGatewayFactory
{
    public static IReadGateway CreateDefault()
    {
        // The default gateway is the ArcGIS one with no host-specific handlers.
        return CreateArcGis(Array.Empty<IReadHandler>());
    }

    public static IReadGateway CreateArcGis(IEnumerable<IReadHandler> hostHandlers)
    {
        if (hostHandlers == null)
        {
            throw new ArgumentNullException(nameof(hostHandlers));
        }

        return Create(new AssetDataService(AssetFeatureSourceFactory.CreateArcGis()), "arcgis", hostHandlers);
    }

    public static IReadGateway CreateStandalone()
    {
        var primaryDataService = new AssetDataService(AssetFeatureSourceFactory.CreateStandaloneFileGdb(""));
        return Create(primaryDataService, "standalone", Array.Empty<IReadHandler>());
    }

    /// <summary>
    /// Runs the readiness probe directly rather than through a gateway and reports Success or
    /// NotReady with the same IsReady and Reason payload under a fixed capability ID.
    /// </summary>
    public static ReadResult ProbeStandalonePrimaryDataSource()
    {
        var readiness = GdalFileGdbAssetFeatureSource.ProbeCurrentProjectModelGdb();
        var provenance = new ReadProvenance
        {
            CapabilityId = "asset.registryStatus.read",
            Source = "ProjectPrimaryAssetDataSource",
            Handler = nameof(ReadGatewayFactory),
        };
        var payload = new { readiness.IsReady, readiness.Reason };
        return readiness.IsReady
            ? ReadResult.Success(payload, provenance)
            : ReadResult.NotReady(payload, provenance, readiness.Reason);
    }

    private static IReadGateway Create(
        IAssetDataService primaryDataService,
        string hostKind,
        IEnumerable<IReadHandler> hostHandlers)
    {
        // Copying to an array enumerates the caller's sequence once, and null entries are rejected
        // before any gateway is built.
        var hostHandlerArray = hostHandlers.ToArray();
        if (hostHandlerArray.Any(handler => handler == null))
        {
            throw new ArgumentException("Host read handlers cannot contain null entries.", nameof(hostHandlers));
        }

        var secondaryDataService = AssetSecondaryDataServiceRouter.CreateDefault();
        var portableHandlers = new IReadHandler[]
        {
            new AssetQueryReadHandler(primaryDataService, secondaryDataService),
            new AssetPrimaryDataReadHandler(primaryDataService),
            new AssetSecondaryDataReadHandler(secondaryDataService),
            new AssetReferenceDataReadHandler(new AssetReferenceDataService()),
            new SavedAssetItemsReadHandler(),
        };
        // The same handler instances are shared by the inner and outer gateways.
        ReadGateway innerGateway = new(portableHandlers, hostKind);
        List<IReadHandler> handlers = new()
        {
            new DataExportReadHandler(innerGateway)
        };
        handlers.AddRange(portableHandlers);
        handlers.AddRange(hostHandlerArray);
        return new ReadGateway(handlers, hostKind);
    }
}
