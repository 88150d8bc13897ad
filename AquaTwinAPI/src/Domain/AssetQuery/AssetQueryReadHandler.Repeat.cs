/*
 * Answers asset query read requests. Read checks the capability id, parses the JSON arguments into
 * a query request, picks a query service, and maps the service's payload to a success or not-ready
 * result with fixed provenance. There are two construction modes. One takes a ready query service
 * that is used for every request. The other takes primary data and a secondary-data router, and
 * builds a fresh AssetQueryService per request from routing hints found in the request arguments.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.AssetQuery;

public sealed class AssetQueryReadHandler : IReadHandler
{
    public const string QueryCapabilityId = "asset.query.read";
    /// <summary>
    /// The primary service and the router are set together by the second constructor and left null
    /// by the first. ResolveService checks them to choose between the fixed service and a
    /// per-request one.
    /// </summary>
    private readonly IAssetQueryService _service;
    private readonly IAssetDataService? _primaryDataService;
    private readonly IAssetSecondaryDataServiceRouter? _secondaryDataServiceRouter;

    public AssetQueryReadHandler(IAssetQueryService service)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    public AssetQueryReadHandler(
        IAssetDataService primaryDataService,
        IAssetSecondaryDataServiceRouter secondaryDataServiceRouter)
    {
        _primaryDataService = primaryDataService ?? throw new ArgumentNullException(nameof(primaryDataService));
        _secondaryDataServiceRouter = secondaryDataServiceRouter ?? throw new ArgumentNullException(nameof(secondaryDataServiceRouter));
        // Builds _service from the route the router resolves when every hint is null.
        _service = new AssetQueryService(primaryDataService, secondaryDataServiceRouter.Resolve(null, null, null, null).Service);
    }

    public bool CanHandle(string capabilityId)
        => string.Equals(capabilityId, QueryCapabilityId, StringComparison.Ordinal);

    public ReadResult Read(ReadRequest request)
    {
        // Null becomes empty and outer whitespace is dropped before the ordinal, case-sensitive
        // match, so ' asset.query.read ' passes but 'Asset.Query.Read' does not.
        var capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        if (!CanHandle(capabilityId))
        {
            return ReadResult.NotSupported(capabilityId);
        }

        // Arguments are parsed before any service is resolved, so malformed input never reaches
        // the router.
        if (!AssetQueryRequestParser.TryParse(request.Arguments, out var queryRequest, out var error))
        {
            return ReadResult.InvalidRequest(QueryCapabilityId, error);
        }

        var service = ResolveService(request);
        var payload = service.Query(queryRequest);
        // A payload with Ready false is returned as NotReady carrying its Reason, not as an
        // invalid request.
        return payload.Ready
            ? ReadResult.Success(payload, CreateProvenance())
            : ReadResult.NotReady(payload, CreateProvenance(), payload.Reason);
    }

    private IAssetQueryService ResolveService(ReadRequest request)
    {
        if (_primaryDataService is null || _secondaryDataServiceRouter is null)
        {
            return _service;
        }

        // Hints come from the raw arguments. assetCategory wins over projectType, and any missing,
        // non-string or blank hint is passed as null.
        var route = _secondaryDataServiceRouter.Resolve(
            request.HostKind,
            GetOptionalString(request.Arguments, "projectPath"),
            GetOptionalString(request.Arguments, "assetCategory") ?? GetOptionalString(request.Arguments, "projectType"),
            GetOptionalString(request.Arguments, "activeInspectionName"));
        return new AssetQueryService(_primaryDataService, route.Service);
    }

    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        if (arguments.ValueKind != JsonValueKind.Object || !arguments.TryGetProperty(propertyName, out var property) || property.ValueKind != JsonValueKind.String)
        {
            return null;
        }

        var value = property.GetString()?.Trim();
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    private static ReadProvenance CreateProvenance()
    {
        return new ReadProvenance
        {
            CapabilityId = QueryCapabilityId,
            Source = "IAssetQueryService",
            Handler = nameof(AssetQueryReadHandler)
        };
    }
}
