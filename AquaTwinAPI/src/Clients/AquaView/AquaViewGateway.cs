/*
 * Validates viewer requests and routes each one to a single method of a caller-supplied data
 * source. Read and PrepareTerrainAsync both run ResolveRequest first, which trims the capability
 * ID, checks the host kind and looks the ID up in the catalog. The matched entry's Family then
 * picks the source call. Terrain preparation and Flood Viewer export work only when the source
 * also implements the matching optional interface.
 */
using System.Collections.Generic;
using System;
using CyneTra.AquaView.Contracts.HostViewer;
using System.Threading;
using System.Threading.Tasks;

namespace AquaTwinAPI.Clients.AquaView
{
    /// <summary>
    /// Coordinates AquaTwin-owned AquaView viewer reads through the explicit
    /// capability catalog and a caller-supplied data source.
    /// </summary>
    public sealed class AquaViewGateway
    {
        private readonly AquaViewCapabilityCatalog _catalog;
        private readonly IAquaViewDataSource _source;

        /// <summary>
        /// A missing catalog is replaced by a default one. Catalog entries are static, so any
        /// catalog instance resolves the same IDs.
        /// </summary>
        public AquaViewGateway(
            IAquaViewDataSource source,
            AquaViewCapabilityCatalog? catalog = null)
        {
            _source = source
                ?? throw new ArgumentNullException(nameof(source));
            _catalog = catalog ?? new AquaViewCapabilityCatalog();
        }

        public IReadOnlyList<AquaViewCapability> GetCapabilities()
        {
            return _catalog.GetCapabilities();
        }

        public AquaViewReadResult Read(AquaViewReadRequest request)
        {
            AquaViewReadResult? invalidRequest = ResolveRequest(
                request,
                out AquaViewReadRequest effectiveRequest,
                out AquaViewCapability capability);
            if (invalidRequest is not null)
            {
                return invalidRequest;
            }

            // Several IDs share a family. For example, the Water UDF zones read and its three
            // write IDs all reach ReadWaterUdf, so only the request's CapabilityId tells the
            // source which one was asked for. Family matching here is ordinal, and a family with
            // no arm gets NotSupported.
            return capability.Family switch
            {
                "projectSession" => _source.ReadProjectSession(effectiveRequest),
                "scenarioRun" => _source.ReadScenarioRun(
                    effectiveRequest),
                "startupFrame" => _source.ReadStartupFrame(
                    effectiveRequest),
                "frameTimestep" => _source.ReadFrameTimestep(
                    effectiveRequest),
                "floodArtifact" => _source.ReadFloodArtifact(
                    effectiveRequest),
                "networkAssets" => _source.ReadNetworkAssets(
                    effectiveRequest),
                "inspectionLayers" => _source.ReadInspectionLayers(
                    effectiveRequest),
                "sewerSimulation" => _source.ReadSewerSimulation(effectiveRequest),
                "valveCriticality" => _source.ReadValveCriticality(
                    effectiveRequest),
                "waterUdf" => _source.ReadWaterUdf(effectiveRequest),
                "terrain" => _source.ReadTerrain(effectiveRequest),
                "viewerSettings" => _source.ReadViewerSettings(
                    effectiveRequest),
                "graph" => _source.ReadGraph(effectiveRequest),
                "diagnostics" => _source.ReadDiagnostics(effectiveRequest),
                "hostReadiness" => _source.ReadHostReadiness(effectiveRequest),
                "mapDisplay" => _source.ReadMapDisplay(effectiveRequest),
                _ => AquaViewReadResult.NotSupported(effectiveRequest.CapabilityId)
            };
        }

        /// <summary>
        /// Failures come back as completed tasks, not exceptions. Only a null request throws, and
        /// it throws synchronously because the method is not async.
        /// </summary>
        public Task<AquaViewReadResult> PrepareTerrainAsync(
            AquaViewReadRequest request,
            CancellationToken cancellationToken = default)
        {
            AquaViewReadResult? invalidRequest = ResolveRequest(
                request,
                out AquaViewReadRequest effectiveRequest,
                out AquaViewCapability capability);
            if (invalidRequest is not null)
            {
                return Task.FromResult(invalidRequest);
            }

            // A valid ID of another family, such as a mapDisplay read, passes resolution but is
            // refused here.
            if (!string.Equals(
                    capability.Family,
                    "terrain",
                    StringComparison.Ordinal))
            {
                return Task.FromResult(
                    AquaViewReadResult.NotSupported(
                        effectiveRequest.CapabilityId));
            }

            // A source that implements only IAquaViewDataSource gets NotSupported rather than an
            // error.
            if (_source is not IAquaViewTerrainPreparer preparer)
            {
                return Task.FromResult(
                    AquaViewReadResult.NotSupported(
                        effectiveRequest.CapabilityId));
            }

            return preparer.PrepareTerrainAsync(
                effectiveRequest,
                cancellationToken);
        }

        /// <summary>
        /// Bypasses capability resolution entirely. A source without IAquaViewFloodViewerExporter
        /// makes this throw NotSupportedException synchronously, unlike the NotSupported result
        /// that PrepareTerrainAsync returns.
        /// </summary>
        public Task<FloodViewerExportSnapshotV1>
            CaptureFloodViewerExportAsync(
                FloodViewerExportSnapshotRequest request,
                CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(request);

            if (_source is not IAquaViewFloodViewerExporter exporter)
            {
                throw new NotSupportedException(
                    "The configured AquaView source does not support static "
                    + "Flood Viewer export.");
            }

            return exporter.CaptureFloodViewerExportAsync(
                request,
                cancellationToken);
        }

        /// <summary>
        /// Returns null with both out values set, or a failure result with both out values left
        /// null, so callers must check the return before using them. Order matters: a request with
        /// a bad host kind and an unknown ID is reported as invalidRequest, not notSupported.
        /// </summary>
        private AquaViewReadResult? ResolveRequest(
            AquaViewReadRequest request,
            out AquaViewReadRequest effectiveRequest,
            out AquaViewCapability capability)
        {
            ArgumentNullException.ThrowIfNull(request);
            effectiveRequest = null!;
            capability = null!;

            if (string.IsNullOrWhiteSpace(request.CapabilityId))
            {
                return AquaViewReadResult.InvalidRequest(
                    string.Empty,
                    "AquaView viewer capability ID is required.");
            }

            string capabilityId = request.CapabilityId.Trim();
            if (request.HostKind is not (
                AquaViewHostKind.Standalone
                or AquaViewHostKind.ArcGis))
            {
                return AquaViewReadResult.InvalidRequest(
                    capabilityId,
                    "AquaView viewer host kind must be Standalone or ArcGis.");
            }

            // Find ignores case, so " AquaView.TerrainStatus.READ " matches once it is trimmed.
            // The null-forgiving operator only silences the compiler ahead of the check below.
            capability = _catalog.Find(capabilityId)!;
            if (capability is null)
            {
                return AquaViewReadResult.NotSupported(capabilityId);
            }

            // The original request is reused when trimming changed nothing. Otherwise a copy holds
            // the trimmed ID but keeps the caller's casing, not the catalog spelling. The
            // Arguments dictionary is shared with the original, not copied.
            effectiveRequest =
                string.Equals(
                    request.CapabilityId,
                    capabilityId,
                    StringComparison.Ordinal)
                    ? request
                    : new AquaViewReadRequest
                    {
                        CapabilityId = capabilityId,
                        HostKind = request.HostKind,
                        Arguments = request.Arguments,
                        MapDisplayAssetProgress =
                            request.MapDisplayAssetProgress
                    };
            return null;
        }
    }
}
