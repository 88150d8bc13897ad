/*
 * Declares an asynchronous, cancellable capture that turns a FloodViewerExportSnapshotRequest into
 * a FloodViewerExportSnapshotV1.
 */
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using CyneTra.AquaView.Contracts.HostViewer;
using Newtonsoft.Json.Linq;

namespace AquaTwinAPI.Clients.AquaView;

public interface IAquaViewFloodViewerExporter
{
    Task<FloodViewerExportSnapshotV1> CaptureFloodViewerExportAsync(
        FloodViewerExportSnapshotRequest request,
        CancellationToken cancellationToken = default);
}
