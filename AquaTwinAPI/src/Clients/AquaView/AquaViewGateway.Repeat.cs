/*
 * Validates a viewer request against the capability catalog and forwards it to the data source
 * method for the capability's family. The synchronous read and terrain preparation share one
 * resolution step that rejects a blank ID or an unaccepted host kind, trims the ID and looks it up
 * ignoring case; a failed step returns its result instead of calling the source.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Clients.AquaView;

public sealed class AquaViewGateway
{
    private readonly AquaViewCapabilityCatalog _catalog;
    private readonly IAquaViewDataSource _source;

    /// <summary>
    /// A missing catalog falls back to a new one, which shares the same static entries.
    /// </summary>
    public AquaViewGateway(IAquaViewDataSource source, AquaViewCapabilityCatalog? catalog = null)
    {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _catalog = catalog ?? new AquaViewCapabilityCatalog();
    }

    public IReadOnlyList<AquaViewCapability> GetCapabilities()
    {
        return _catalog.GetCapabilities();
    }

    public AquaViewReadResult Read(AquaViewReadRequest request)
    {
        var resolutionResult = ResolveRequest(request, out var resolvedRequest, out var resolvedCapability);
        if (resolutionResult is not null)
        {
            return resolutionResult;
        }

        // Both are non-null here because ResolveRequest fills them whenever it returns null.
        var effectiveRequest = resolvedRequest!;
        var capability = resolvedCapability!;

        // Family, not ID, picks the method: inspection readiness goes to ReadInspectionLayers and
        // the three sewer IDs all go to ReadSewerSimulation. A family with no arm here comes back
        // notSupported.
        return capability.Family switch
        {
            "projectSession" => _source.ReadProjectSession(effectiveRequest),
            "scenarioRun" => _source.ReadScenarioRun(effectiveRequest),
            "startupFrame" => _source.ReadStartupFrame(effectiveRequest),
            "frameTimestep" => _source.ReadFrameTimestep(effectiveRequest),
            "floodArtifact" => _source.ReadFloodArtifact(effectiveRequest),
            "networkAssets" => _source.ReadNetworkAssets(effectiveRequest),
            "inspectionLayers" => _source.ReadInspectionLayers(effectiveRequest),
            "sewerSimulation" => _source.ReadSewerSimulation(effectiveRequest),
            "valveCriticality" => _source.ReadValveCriticality(effectiveRequest),
            "terrain" => _source.ReadTerrain(effectiveRequest),
            "viewerSettings" => _source.ReadViewerSettings(effectiveRequest),
            "graph" => _source.ReadGraph(effectiveRequest),
            "diagnostics" => _source.ReadDiagnostics(effectiveRequest),
            "hostReadiness" => _source.ReadHostReadiness(effectiveRequest),
            _ => AquaViewReadResult.NotSupported(effectiveRequest.CapabilityId)
        };
    }

    public Task<AquaViewReadResult> PrepareTerrainAsync(
        AquaViewReadRequest request,
        CancellationToken cancellationToken = default)
    {
        var resolutionResult = ResolveRequest(request, out var resolvedRequest, out var resolvedCapability);
        if (resolutionResult is not null)
        {
            return Task.FromResult(resolutionResult);
        }

        var effectiveRequest = resolvedRequest!;
        var capability = resolvedCapability!;

        // Only the terrain status ID has the terrain family, so any other valid capability is
        // refused here.
        if (!string.Equals(capability.Family, "terrain", StringComparison.Ordinal))
        {
            return Task.FromResult(AquaViewReadResult.NotSupported(effectiveRequest.CapabilityId));
        }

        // Terrain preparation is an optional interface on the source; without it the request is
        // notSupported.
        var preparer = _source as IAquaViewTerrainPreparer;
        if (preparer is null)
        {
            return Task.FromResult(AquaViewReadResult.NotSupported(effectiveRequest.CapabilityId));
        }

        return preparer.PrepareTerrainAsync(effectiveRequest, cancellationToken);
    }

    private AquaViewReadResult? ResolveRequest(
        AquaViewReadRequest request,
        out AquaViewReadRequest? effectiveRequest,
        out AquaViewCapability? capability)
    {
        // A null request throws; every other problem becomes a result.
        ArgumentNullException.ThrowIfNull(request);

        effectiveRequest = null;
        capability = null;

        if (string.IsNullOrWhiteSpace(request.CapabilityId))
        {
            return AquaViewReadResult.InvalidRequest(string.Empty, "AquaView viewer capability ID is required.");
        }

        var capabilityId = request.CapabilityId.Trim();
        // Unknown and any other host kind are rejected, matching the two kinds the catalog lists
        // for every capability.
        if (request.HostKind is not (AquaViewHostKind.Standalone or AquaViewHostKind.ArcGis))
        {
            return AquaViewReadResult.InvalidRequest(
                capabilityId,
                $"AquaView viewer host kind must be {AquaViewHostKind.Standalone} or {AquaViewHostKind.ArcGis}.");
        }

        capability = _catalog.Find(capabilityId);
        if (capability is null)
        {
            return AquaViewReadResult.NotSupported(capabilityId);
        }

        // The incoming request is reused when the ID had no surrounding spaces; otherwise a copy
        // carries the trimmed ID with the same host kind and argument dictionary. Case is kept as
        // sent, so " aquaview.TERRAINSTATUS.read " becomes "aquaview.TERRAINSTATUS.read", not the
        // catalog spelling.
        effectiveRequest = string.Equals(request.CapabilityId, capabilityId, StringComparison.Ordinal)
            ? request
            : new AquaViewReadRequest
            {
                CapabilityId = capabilityId,
                HostKind = request.HostKind,
                Arguments = request.Arguments
            };

        return null;
    }
}
