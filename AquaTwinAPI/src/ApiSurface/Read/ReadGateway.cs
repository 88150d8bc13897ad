/*
 * Routes read requests to the first registered handler whose CanHandle accepts the capability ID,
 * after checking the request's host kind against the gateway's own. Both host kinds are normalized
 * to lowercase with aliases folded, so "ArcGISPro" and "arc-gis" compare as "arcgis"; a blank host
 * kind on either side skips the check. Read trims and requires the capability ID and checks
 * cancellation around the handler call. OpenRows is the streaming path and hands off only to
 * handlers that implement IStreamingReadHandler.
 */
namespace AquaTwinAPI.ApiSurface.Read;

public sealed class ReadGateway : IReadGateway, IStreamingReadGateway
{
    private readonly IReadOnlyList<IReadHandler> _handlers;
    private readonly string? _hostKind;

    public ReadGateway(IEnumerable<IReadHandler> handlers, string? hostKind = null)
    {
        // The handler list is copied once here and its order decides routing, since the first
        // handler that accepts an ID wins.
        _handlers = handlers?.ToList() ?? throw new ArgumentNullException(nameof(handlers));
        _hostKind = NormalizeHostKind(hostKind);
    }

    public ReadResult Read(ReadRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var capabilityId = request.CapabilityId?.Trim() ?? string.Empty;
        // Cancellation is checked before validation, so a cancelled token throws even for a
        // request with an empty ID.
        request.CancellationToken.ThrowIfCancellationRequested();
        if (capabilityId.Length == 0)
        {
            return ReadResult.InvalidRequest(string.Empty, "Read capability ID is required.");
        }

        var requestHostKind = NormalizeHostKind(request.HostKind);
        // E.g. a gateway built with "arcgis" accepts a request for "ArcGISPro", which normalizes
        // to "arcgis", but rejects one for "standalone".
        if (!string.IsNullOrWhiteSpace(_hostKind)
            && !string.IsNullOrWhiteSpace(requestHostKind)
            && !string.Equals(_hostKind, requestHostKind, StringComparison.OrdinalIgnoreCase))
        {
            return ReadResult.InvalidRequest(
                capabilityId,
                $"Read capability '{capabilityId}' requested host mode '{requestHostKind}', but this gateway is configured for '{_hostKind}'.");
        }

        var handler = _handlers.FirstOrDefault(candidate => candidate.CanHandle(capabilityId));
        if (handler == null)
        {
            return ReadResult.NotSupported(capabilityId);
        }

        request.CancellationToken.ThrowIfCancellationRequested();
        var result = handler.Read(request);
        // A result the handler already produced is dropped with an exception if the token was
        // cancelled while it ran.
        request.CancellationToken.ThrowIfCancellationRequested();
        return result;
    }

    public ReadResult OpenRows(ReadRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        request.CancellationToken.ThrowIfCancellationRequested();
        var requestHostKind = NormalizeHostKind(request.HostKind);
        if (!string.IsNullOrWhiteSpace(_hostKind)
            && !string.IsNullOrWhiteSpace(requestHostKind)
            && !string.Equals(_hostKind, requestHostKind, StringComparison.OrdinalIgnoreCase))
        {
            return ReadResult.InvalidRequest(request.CapabilityId, "Streaming read host mode does not match the configured gateway.");
        }

        // The capability ID is passed untrimmed here; the result is null when no handler matches
        // or the matching handler does not support streaming.
        var handler = _handlers.FirstOrDefault(candidate => candidate.CanHandle(request.CapabilityId));
        return (handler as IStreamingReadHandler)?.OpenRows(request);
    }

    private static string? NormalizeHostKind(string? hostKind)
    {
        if (string.IsNullOrWhiteSpace(hostKind))
        {
            return null;
        }

        // E.g. " File " becomes "standalone"; unrecognized values pass through trimmed and
        // lowercased.
        return hostKind.Trim().ToLowerInvariant() switch
        {
            "arcgispro" or "arcgis" or "arc-gis" => "arcgis",
            "standalone" or "file" => "standalone",
            var normalized => normalized,
        };
    }
}
