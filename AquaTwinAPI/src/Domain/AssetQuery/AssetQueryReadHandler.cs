/*
 * Serves read requests for the asset query capability. It checks the capability id, parses the
 * arguments with AssetQueryRequestParser, chooses a query service and wraps the outcome as success
 * or not-ready with fixed provenance. One constructor takes a fixed service. The other takes
 * primary data plus a secondary router, and from then on builds a service per request from the
 * routing arguments.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.AssetQuery;

public sealed class AssetQueryReadHandler : IReadHandler
{
    public const string QueryCapabilityId = "asset.query.read";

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
        _secondaryDataServiceRouter = secondaryDataServiceRouter
            ?? throw new ArgumentNullException(nameof(secondaryDataServiceRouter));
        // This eager default uses the router's argument-less Resolve.
        _service = new AssetQueryService(
            primaryDataService,
            secondaryDataServiceRouter.Resolve().Service);
    }

    public bool CanHandle(string? capabilityId)
    {
        return string.Equals(capabilityId, QueryCapabilityId, StringComparison.Ordinal);
    }

    public ReadResult Read(ReadRequest request)
    {
        // Trimming means " asset.query.read " is accepted. A null id becomes empty and is reported
        // as not supported.
        var capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        if (!CanHandle(capabilityId))
        {
            return ReadResult.NotSupported(capabilityId);
        }

        // Parsing runs before any service is resolved, so invalid arguments never touch the
        // router. The error is reported under the canonical id.
        if (!AssetQueryRequestParser.TryParse(request.Arguments, out var queryRequest, out var error, out var validationError, "arguments"))
        {
            return ReadResult.InvalidRequest(QueryCapabilityId, error, validationError);
        }

        var service = ResolveService(request);
        var result = service.Query(queryRequest);
        // The result is returned in both cases. Ready only selects success versus not-ready, and
        // Reason is passed through in the latter case.
        return result.Ready
            ? ReadResult.Success(result, CreateProvenance())
            : ReadResult.NotReady(result, CreateProvenance(), result.Reason);
    }

    private IAssetQueryService ResolveService(ReadRequest request)
    {
        // Only the single-service constructor leaves these fields null, so that path always reuses
        // the fixed service.
        if (_primaryDataService == null || _secondaryDataServiceRouter == null)
        {
            return _service;
        }

        // A blank assetCategory reads as null, which lets projectType apply. For example,
        // {"assetCategory":" ","projectType":"X"} routes with "X".
        var route = _secondaryDataServiceRouter.Resolve(
            request.HostKind,
            GetOptionalString(request.Arguments, "projectPath"),
            GetOptionalString(request.Arguments, "assetCategory")
                ?? GetOptionalString(request.Arguments, "projectType"),
            GetOptionalString(request.Arguments, "activeInspectionName"));
        return new AssetQueryService(_primaryDataService, route.Service);
    }

    /// <summary>
    /// Returns null when the arguments are not an object, the property is missing, the value is not
    /// a string (for example, a number), or the trimmed text is blank.
    /// </summary>
    private static string? GetOptionalString(JsonElement arguments, string propertyName)
    {
        if (arguments.ValueKind != JsonValueKind.Object
            || !arguments.TryGetProperty(propertyName, out var property)
            || property.ValueKind != JsonValueKind.String)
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
            Source = nameof(IAssetQueryService),
            Handler = nameof(AssetQueryReadHandler),
        };
    }
}
