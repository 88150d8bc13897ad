using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using AquaTwinAPI.Domain.AssetQuery;
using AquaTwinAPI.Domain.ReferenceData;
using AquaTwinAPI.Domain.PrimaryData;
using AquaTwinAPI.Domain.SavedItems;
using AquaTwinAPI.Domain.SecondaryData;
using AquaTwinAPI.Domain.ExportData;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.ApiSurface.Capabilities;

/// <summary>
/// Owns first-party AquaTwin domain registrations. Host-specific providers are
/// accepted only as an optional boundary; misc framework or unrelated domains are
/// outside this catalog contract.
/// </summary>
public static class CapabilityCatalogFactory
{
    public static CapabilityCatalog CreateCatalog(
        AccessOptions? options = null,
        IEnumerable<ICapabilityProvider>? hostProviders = null)
    {
        // Uses the default providers, which build the primary data provider without passing it a
        // data service.
        return new CapabilityCatalog(CreateDefaultProviders(hostProviders), options);
    }

    /// <summary>
    /// Standalone catalog that wires the primary asset data capabilities to a
    /// standalone File GDB-backed service. This keeps capability discovery
    /// independent from real host adapters.
    /// </summary>
    public static CapabilityCatalog CreateStandalone(
        AccessOptions? options = null,
        IEnumerable<ICapabilityProvider>? hostProviders = null)
    {
        return new CapabilityCatalog(CreateStandaloneProviders(hostProviders), options);
    }

    /// <summary>
    /// Host providers come after the first-party ones. Each call returns a new list.
    /// </summary>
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
        // Each call gets a feature source from the factory and wraps it in a new data service.
        // This ties primary data discovery to File GDB and not to a host adapter.
        var featureSource = AssetFeatureSourceFactory.CreateStandaloneFileGdb();
        IAssetDataService assetDataService = new AssetDataService(featureSource);

        return CreateProviders(
            new AssetPrimaryDataCapabilityProvider(assetDataService),
            hostProviders);
    }

    private static IReadOnlyList<ICapabilityProvider> CreateProviders(
        ICapabilityProvider primaryDataProvider,
        IEnumerable<ICapabilityProvider>? hostProviders)
    {
        // First-party providers always come first in this fixed order. Host providers are appended
        // afterwards, and nothing here checks for IDs that overlap.
        var providers = new List<ICapabilityProvider>
        {
            new DataExportCapabilityProvider(),
            new AssetQueryCapabilityProvider(),
            primaryDataProvider,
            new AssetSecondaryDataCapabilityProvider(),
            new AssetReferenceDataCapabilityProvider(),
            new SavedAssetItemsCapabilityProvider()
        };

        // A null host sequence adds nothing.
        if (hostProviders != null)
        {
            providers.AddRange(hostProviders);
        }

        return providers;
    }
}
