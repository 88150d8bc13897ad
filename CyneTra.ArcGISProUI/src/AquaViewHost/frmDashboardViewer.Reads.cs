/*
 * Turns the gateway's AquaView read results into the read results the page expects, and feeds the
 * dashboard export. A network asset read is normalized against the primary length field and leaves
 * a summary in _lastPrimaryNetworkSummary. For the export, qualifying layers are copied once each,
 * and sewer asset types get the names that EnrichModelSummaryOutputs reports back. Map Display
 * frames come from a lazy iterator: each step checks the export cancellation, reads one timestep
 * and reports progress. The result is split into drawn layer values and property values.
 */
using System.Text.Json.Nodes;
using System.Windows.Forms;
using AquaTwinAPI.ApiSurface.Read;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AquaView.WebHost;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    /// <summary>
    /// The viewer's reads through the AquaView gateway: outcome checks, the conversion to the page's
    /// read result, and the export's sewer properties, network layers and Map Display frames.
    /// </summary>
    public partial class frmDashboardViewer : Form
    {
        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "Success" does not count as success.
        /// </summary>
        private static bool IsSuccess(AquaViewReadResult result) =>
            string.Equals(result.Outcome, "success", StringComparison.Ordinal);

        /// <summary>
        /// Outcome, message and payload pass through unchanged. The provenance keeps its capability
        /// id and handler, but its Source is always this fixed label.
        /// </summary>
        private static ReadResult ToReadResult(AquaViewReadResult result) => new()
        {
            Outcome = result.Outcome,
            Message = result.Message,
            Payload = result.Payload,
            Provenance = new ReadProvenance
            {
                CapabilityId = result.Provenance.CapabilityId,
                Source = "AquaViewArcGisDashboard",
                Handler = result.Provenance.Handler
            }
        };

        /// <summary>
        /// A network asset read answers the page with the same layers SendNetworkAssetsAsync sends:
        /// primary lengths normalized, and the primary summary kept for the length fallback.
        /// </summary>
        private ReadResult ToDashboardNetworkReadResult(AquaViewReadResult result)
        {
            // A failed read, another payload type or blank JSON is converted as it is, without
            // normalization.
            if (!IsSuccess(result) || result.Payload is not AquaViewNetworkAssetsPayload payload || string.IsNullOrWhiteSpace(payload.Json))
                return ToReadResult(result);
            string? lengthField = GetDashboardPrimaryNetworkLengthField();
            // When normalization returns null, the original JSON is kept.
            string json = NormalizeDashboardNetworkPayloadJson(payload.Json, lengthField) ?? payload.Json;
            // The cached summary is replaced only when one can be built. Otherwise the previous
            // summary stays.
            if (SummarizePrimaryNetworkAsset(json, lengthField) is { } summary)
                _lastPrimaryNetworkSummary = summary;
            ReadResult converted = ToReadResult(result);
            // Only the payload's Json changes. The record copy keeps its other members.
            return new ReadResult
            {
                Outcome = converted.Outcome,
                Message = converted.Message,
                Payload = payload with { Json = json },
                Provenance = converted.Provenance
            };
        }

        /// <summary>The absolute project folder (the folder of a project file); empty when blank.</summary>
        private static string ResolveApiProjectPath(string projectPath, string projectType)
        {
            // A blank path returns empty instead of reaching GetFullPath, which would throw.
            if (string.IsNullOrWhiteSpace(projectPath))
                return string.Empty;
            string fullPath = Path.GetFullPath(projectPath);
            // An existing file gives its folder. An existing folder, or a path that does not
            // exist, is kept as its full path.
            return File.Exists(fullPath) ? Path.GetDirectoryName(fullPath) ?? fullPath : fullPath;
        }

        /// <summary>
        /// Copies the layers that have an id not yet exported and GeoJSON into target, enabled, and
        /// records their ids.
        /// </summary>
        private static void AddQualifiedNetworkAssets(JsonArray? source, JsonArray target, HashSet<string> exportedAssetIds)
        {
            // Entries that are not objects are skipped, and a null source adds nothing.
            foreach (JsonObject asset in source?.OfType<JsonObject>().ToArray() ?? Array.Empty<JsonObject>())
            {
                string id = ReadFirstJsonString(asset, "id");
                // Add runs last, so an id is recorded only for a layer with GeoJSON. A repeated id
                // is skipped, so the first layer with that id wins.
                if (id.Length == 0 || asset["geoJson"] is null || !exportedAssetIds.Add(id))
                    continue;
                // A JsonNode can have only one parent, so the layer is deep-cloned before it goes
                // into target. Setting "enabled" on the copy leaves the source unchanged.
                var copy = (JsonObject)asset.DeepClone();
                copy["enabled"] = true;
                target.Add(copy);
            }
        }

        /// <summary>
        /// The sewer counterpart of EnrichModelSummaryOutputs over the SWMM objects the export
        /// lists; onAssetRead gets the type's name ("Junction", "Conduit", ...).
        /// </summary>
        private static void EnrichSewerPerformanceSummaryOutputs(
            JsonArray networkAssets,
            CyneTra.Core.SWMM.SWMMModelInfo modelInfo,
            int timeStep,
            Action<string, string, IReadOnlyList<AssetDataSection>> onAssetRead)
        {
            (SewerAssetType type, string text)[] assetTypes =
            {
                (SewerAssetType.Junction, "Junction"), (SewerAssetType.Pipe, "Conduit"),
                (SewerAssetType.Storage, "Storage"), (SewerAssetType.Outfall, "Outfall"),
                (SewerAssetType.Pump, "Pump"), (SewerAssetType.Divider, "Divider"),
                (SewerAssetType.Orifice, "Orifice"), (SewerAssetType.Weir, "Weir"),
                (SewerAssetType.Outlet, "Outlet"), (SewerAssetType.Subcatchment, "Subcatchment"),
                (SewerAssetType.Gage, "Raingage")
            };
            // Keyed by the enum's int value, which is what the callback passes back. For example,
            // Pipe maps to "Conduit" and Gage to "Raingage".
            var names = assetTypes.ToDictionary(item => (int)item.type, item => item.text);
            EnrichModelSummaryOutputs(
                networkAssets,
                "sewer",
                modelInfo,
                timeStep,
                assetTypes.Select(item => ((int)item.type, item.text)),
                (type, id, sections) => onAssetRead(names[type], id, sections));
        }

        /// <summary>
        /// One frame read a timestep with every export layer: the first frameLayerCount layers are
        /// drawn in the frame, the rest make its property frame.
        /// </summary>
        private IEnumerable<MapDisplayExportFrame> EnumerateMapDisplayExportFrames(
            AquaViewMapDisplayFrameRequestV1 request,
            IReadOnlyList<MapDisplayExportLayer> exportLayers,
            int startIndex,
            int endIndex,
            int frameCount,
            IProgress<DashboardExportProgressUpdate>? progress,
            int frameLayerCount,
            IReadOnlyList<AquaViewMapDisplayTimestep> timesteps)
        {
            static bool Same(MapDisplayExportLayer layer, AquaViewMapDisplayLayerValues values) =>
                layer.ObjectTypeId == values.ObjectTypeId && layer.FieldId == values.FieldId;
            // One read per frame asks for every export layer at once, with repeated requests
            // removed.
            AquaViewMapDisplayLayerRequest[] layers = exportLayers
                .Select(layer => new AquaViewMapDisplayLayerRequest(layer.ObjectTypeId, layer.FieldId))
                .Distinct()
                .ToArray();
            // The layers are split by position. With 5 layers and frameLayerCount 2, the first 2
            // are drawn and the other 3 go to the property frame.
            MapDisplayExportLayer[] frameLayers = exportLayers.Take(frameLayerCount).ToArray();
            MapDisplayExportLayer[] propertyLayers = exportLayers.Skip(frameLayerCount).ToArray();
            // The range is inclusive. Because this is an iterator, each read happens only when the
            // consumer asks for the next frame.
            for (int index = startIndex; index <= endIndex; index++)
            {
                // After the viewer starts closing, the next frame throws
                // OperationCanceledException and no further reads are made.
                _exportCancellation.Token.ThrowIfCancellationRequested();
                // timesteps is indexed by the absolute timestep index, so it must cover endIndex.
                // Each frame gets its own request id.
                AquaViewMapDisplayFrameV1 frame = ReadRequiredApiPayload<AquaViewMapDisplayFrameV1>(
                    "aquaview.mapDisplay.frame.read",
                    new Dictionary<string, object?>
                    {
                        ["payload"] = request with
                        {
                            RequestId = "export-frame-" + index,
                            TimestepIndex = index,
                            ExpectedTimestampUtc = timesteps[index].TimestampUtc,
                            Layers = layers
                        }
                    });
                int done = index - startIndex + 1;
                // Progress runs from 90 to 93 with integer division. With frameCount 10, the fifth
                // frame gives 90 + 15 / 10 = 91 and the last gives 93. Math.Max avoids dividing by
                // zero.
                progress?.Report(new DashboardExportProgressUpdate(
                    $"Exporting Map Display frames: {done:N0} / {frameCount:N0}",
                    90 + 3 * done / Math.Max(1, frameCount)));
                // Both parts come from the same read: the frame keeps the values of the drawn
                // layers, and the property frame gets the values of the other layers.
                yield return new MapDisplayExportFrame(
                    frame with { LayerValues = frame.LayerValues.Where(values => frameLayers.Any(layer => Same(layer, values))).ToArray() },
                    new MapDisplayExportPropertyFrame(
                        index,
                        frame.LayerValues.Where(values => propertyLayers.Any(layer => Same(layer, values)))
                            .Select(MapDisplayExportPropertyLayer.FromLayer)
                            .ToArray()));
            }
        }

        /// <summary>The property catalog of the run, one entry per exported asset.</summary>
        private IEnumerable<MapDisplayExportAssetProperty> EnumerateMapDisplayExportAssetProperties(
            AquaViewMapDisplayPropertyCatalogRequestV1 request)
        {
            // The catalog is read when this method is called. Only the mapping into export entries
            // is deferred.
            AquaViewMapDisplayPropertyCatalogV1 catalog = ReadRequiredApiPayload<AquaViewMapDisplayPropertyCatalogV1>(
                "aquaview.mapDisplay.propertyCatalog.read",
                new Dictionary<string, object?> { ["payload"] = request });
            // The run summary's pinned state and unavailable reason are repeated on every asset
            // entry.
            return catalog.Assets.Select(asset => new MapDisplayExportAssetProperty(
                asset.AssetKey,
                asset.ModelInputSections,
                asset.ModelInputUnavailableReason,
                catalog.RunSummaryPinned,
                catalog.RunSummaryUnavailableReason));
        }

        /// <summary>Reports each value on the reporting thread, without Progress&lt;T&gt;'s posting.</summary>
        private sealed class InlineProgress<T>(Action<T> report) : IProgress<T>
        {
            /// <summary>
            /// The delegate runs synchronously on the thread that calls Report.
            /// </summary>
            public void Report(T value) => report(value);
        }
    }
}
