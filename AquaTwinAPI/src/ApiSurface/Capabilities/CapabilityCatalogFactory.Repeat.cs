/*
 * Assembles provider lists and wraps them in catalogs. The default and standalone paths differ
 * only in the primary-data provider: the standalone one gets an AssetDataService over the feature
 * source from CreateStandaloneFileGdb. Both share the other built-in providers, and host-supplied
 * providers are added after the built-ins, so their capabilities come last in catalog order.
 */
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using AquaTwinAPI.Domain.AssetQuery;
using AquaTwinAPI.Domain.ExportData;
using AquaTwinAPI.Domain.PrimaryData;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.ApiSurface.Capabilities;

public static class CapabilityCatalogFactory
{
    /// <summary>
    /// Every call builds fresh provider instances and a new catalog.
    /// </summary>
    public static CapabilityCatalog CreateCatalog(
        AccessOptions? options = null,
        IEnumerable<ICapabilityProvider>? hostProviders = null)
    {
        return new CapabilityCatalog(CreateDefaultProviders(hostProviders), options);
    }

    public static CapabilityCatalog CreateStandalone(
        AccessOptions? options = null,
        IEnumerable<ICapabilityProvider>? hostProviders = null)
    {
        return new CapabilityCatalog(CreateStandaloneProviders(hostProviders), options);
    }

    public static IReadOnlyList<ICapabilityProvider> CreateDefaultProviders(
        IEnumerable<ICapabilityProvider>? hostProviders = null)
    {
        return CreateProviders(
            new AssetPrimaryDataCapabilityProvider(),
            hostProviders);
    }

    public static IReadOnlyList<ICapabilityProvider> CreateStandaloneProviders(
        IEnumerable<ICapabilityProvider>? hostProviders = null)
    {
        return CreateProviders(
            new AssetPrimaryDataCapabilityProvider(new AssetDataService(AssetFeatureSourceFactory.CreateStandaloneFileGdb())),
            hostProviders);
    }

    /// <summary>
    /// The catalog keeps provider order, so this list sets discovery order; null hostProviders
    /// yields the built-ins only.
    /// </summary>
    private static IReadOnlyList<ICapabilityProvider> CreateProviders(
        ICapabilityProvider primaryDataProvider,
        IEnumerable<ICapabilityProvider>? hostProviders)
    {
        var providers = new List<ICapabilityProvider>
        {
            new DataExportCapabilityProvider(),
            new AssetQueryCapabilityProvider(),
            primaryDataProvider,
            new AquaTwinAPI.Domain.SecondaryData.AssetSecondaryDataCapabilityProvider(),
            new AquaTwinAPI.Domain.ReferenceData.AssetReferenceDataCapabilityProvider(),
            new AquaTwinAPI.Domain.SavedItems.SavedAssetItemsCapabilityProvider()
        };

        if (hostProviders != null)
        {
            providers.AddRange(hostProviders);
        }

        return providers;
    }
}
