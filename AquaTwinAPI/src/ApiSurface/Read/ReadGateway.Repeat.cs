/*
 * Dispatches read requests by capability ID to the first handler that claims it, after checking
 * that a requested host kind agrees with the gateway's own. Host kinds are lower-cased with
 * aliases folded, so "ArcGISPro" and "arcgis" compare equal. The factory wires two gateways: an
 * inner one over the domain handlers, and an outer one that puts an export handler in front and
 * hands it the inner gateway.
 */
using AquaTwinAPI.Domain.ExportData;
using AquaTwinAPI.Domain.PrimaryData;
using AquaTwinAPI.Domain.ReferenceData;
using AquaTwinAPI.Domain.AssetQuery;
using AquaTwinAPI.Domain.SavedItems;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.AssetModule.Service;
using System.Linq;

namespace AquaTwinAPI.ApiSurface.Read;

/// <summary>
/// Routes explicit Read capabilities to narrow handlers.
/// This is intentionally not a generic query executor.
/// </summary>
public sealed class ReadGateway : IReadGateway
{
    /// <summary>
    /// Checked in list order by Read; the first handler whose CanHandle returns true gets the
    /// request.
    /// </summary>
    private readonly IReadOnlyList<IReadHandler> _handlers;
    private readonly string? _hostKind;

    public ReadGateway(IEnumerable<IReadHandler> handlers, string? hostKind = null)
    {
        _handlers = handlers?.ToList() ?? throw new ArgumentNullException(nameof(handlers));
        _hostKind = NormalizeHostKind(hostKind);
    }

    public ReadResult Read(ReadRequest request)
    {
        if (request is null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        if (capabilityId.Length == 0)
        {
            return ReadResult.InvalidRequest(string.Empty, "Read capability ID is required.");
        }

        var requestedHostKind = NormalizeHostKind(request.HostKind);
        // A mismatch is rejected only when both sides name a host; a request without a host kind,
        // or a gateway built without one, skips this check. For example, with gateway "arcgis",
        // the request "arc-gis" becomes "arcgis" and passes, while "file" becomes "standalone" and
        // is rejected.
        if (!string.IsNullOrWhiteSpace(_hostKind) &&
            !string.IsNullOrWhiteSpace(requestedHostKind) &&
            !string.Equals(_hostKind, requestedHostKind, StringComparison.OrdinalIgnoreCase))
        {
            return ReadResult.InvalidRequest(
                capabilityId,
                $"Read capability '{capabilityId}' requested host mode '{requestedHostKind}', but this gateway is configured for '{_hostKind}'.");
        }

        // The capability ID is trimmed for matching, but the handler receives the original request
        // with its untrimmed ID.
        var handler = _handlers.FirstOrDefault((candidate) => candidate.CanHandle(capabilityId));
        if (handler is null)
        {
            return ReadResult.NotSupported(capabilityId);
        }

        return handler.Read(request);
    }

    private static string? NormalizeHostKind(string? hostKind)
    {
        if (string.IsNullOrWhiteSpace(hostKind))
        {
            return null;
        }

        // Trimming and lower-casing come first, so aliases match in any casing. Unknown values
        // pass through lower-cased; for example, " Web " becomes "web".
        var normalized = hostKind.Trim().ToLowerInvariant();
        return normalized switch
        {
            "arcgis" or "arcgispro" or "arc-gis" => "arcgis",
            "standalone" or "file" => "standalone",
            _ => normalized,
        };
    }
}

public static class ReadGatewayFactory
{
    public static IReadGateway CreateDefault()
    {
        return Create(new AssetDataService(AssetFeatureSourceFactory.CreateArcGis()), "arcgis");
    }

    public static IReadGateway CreateStandalone()
    {
        return Create(new AssetDataService(AssetFeatureSourceFactory.CreateStandaloneFileGdb()), "standalone");
    }

    /// <summary>
    /// Builds a result directly from the file geodatabase probe without going through a gateway. It
    /// reports success or notReady with the same isReady and reason payload under a fixed
    /// capability ID.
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
        var payload = new
        {
            isReady = readiness.IsReady,
            reason = readiness.Reason,
        };

        return readiness.IsReady
            ? ReadResult.Success(payload, provenance)
            : ReadResult.NotReady(payload, provenance, readiness.Reason);
    }

    private static IReadGateway Create(IAssetDataService primaryDataService, string hostKind)
    {
        // The same secondary data service instance is shared by the query handler and the
        // secondary data handler.
        var secondaryDataService = AssetSecondaryDataServiceRouter.CreateDefault();
        IReadHandler[] domainHandlers =
        [
            new AssetQueryReadHandler(primaryDataService, secondaryDataService),
            new AssetPrimaryDataReadHandler(primaryDataService),
            new AssetSecondaryDataReadHandler(
                secondaryDataService),
            new AssetReferenceDataReadHandler(new AssetReferenceDataService()),
            new SavedAssetItemsReadHandler(),
        ];

        var gateway = new ReadGateway(domainHandlers, hostKind);
        // The export handler is placed first and receives the inner gateway, which does not
        // contain it, so reads it routes through that gateway reach only the domain handlers.
        return new ReadGateway([new DataExportReadHandler(gateway), .. domainHandlers], hostKind);
    }
}
