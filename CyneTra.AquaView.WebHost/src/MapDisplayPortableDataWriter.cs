/*
 * Writes a map display export as a set of JavaScript asset files plus one static-data script. Each
 * large piece is serialized to JSON, gzip-compressed, base64-encoded and wrapped in a call to
 * window.__AquaViewMapDisplayChunk. These pieces are the 2D and 3D geometry, the per-timestep
 * frames and outputs, the property row chunks, the catalog and the reference layers. The main
 * payload keeps only the returned key and asset path for each chunk. Data is read from the
 * export's stream when one is present, otherwise from its in-memory collections. The stream's
 * cancellation token is checked between chunks.
 */
using System.Buffers.Binary;
using System.Linq;
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;

namespace CyneTra.AquaView.WebHost;

internal static class MapDisplayPortableDataWriter
{
    /// <summary>
    /// Number of property rows per properties chunk; a catalog location is the index of the chunk
    /// holding that asset's row.
    /// </summary>
    private const int PropertyChunkSize = 128;
    /// <summary>
    /// camelCase output, also used when serializing section layouts into schema comparison keys.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    internal static void Write(
        DashboardExportPackageRequest request,
        MapDisplayExportData data,
        string folder,
        object definition)
    {
        // Random prefix shared by every chunk key in this export and written as the payload's own
        // key.
        var key = Guid.NewGuid().ToString("N");
        // Without a stream, CancellationToken.None makes every cancellation check a no-op.
        var cancellation = data.Stream?.CancellationToken ?? CancellationToken.None;
        // Writes assets/map-display-{name}.js and returns its key and relative path; File.Create
        // truncates, so a repeated name would overwrite an earlier chunk.
        object ChunkPayload(string name, object value)
        {
            cancellation.ThrowIfCancellationRequested();
            var chunkKey = key + ":" + name;
            var relative = "assets/map-display-" + name + ".js";
            var path = Path.Combine(folder, relative);
            using (var file = File.Create(path))
            using (var writer = new StreamWriter(file, new System.Text.UTF8Encoding(false), 1024, leaveOpen: true))
            {
                // The flush pushes the call prefix into the file before the CryptoStream starts
                // writing to the same file directly; without it the buffered prefix would land
                // after the base64 text.
                writer.Write("window.__AquaViewMapDisplayChunk(" + JsonSerializer.Serialize(chunkKey) + ",\"");
                writer.Flush();
                // Leaves the file open so the closing text can still be written after the base64
                // stream is disposed.
                using (var base64 = new System.Security.Cryptography.CryptoStream(
                    file,
                    new System.Security.Cryptography.ToBase64Transform(),
                    System.Security.Cryptography.CryptoStreamMode.Write,
                    true))
                {
                    using (var gzip = new System.IO.Compression.GZipStream(
                        base64,
                        System.IO.Compression.CompressionLevel.Optimal,
                        true))
                    {
                        // Synchronous wait on the async serializer; disposing gzip at the end of
                        // this block writes the gzip trailer into the base64 stream.
                        JsonSerializer.SerializeAsync(gzip, value, Json, cancellation).GetAwaiter().GetResult();
                    }

                    // Emits the final partial base64 group with padding; it must follow the gzip
                    // disposal, or the trailer would be cut off.
                    base64.FlushFinalBlock();
                }

                // The writer is disposed before the file, so this closing text is flushed while
                // the file is still open.
                writer.Write("\");");
                return new { key = chunkKey, asset = relative };
            }
        }

        // Definition order of asset keys for each object type, taken from the geometry; frames
        // drop a layer's assetOrder when it matches this order.
        var orders = data.Geometry.Objects.GroupBy(item => item.ObjectTypeId)
            .ToDictionary(
                group => group.Key,
                group => group.Select(item => item.AssetKey).ToArray());
        // The frame is copied with LayerValues emptied and its layers are packed separately.
        // Example: geometry order for type 3 is [a,b]; a layer ordered [a,b] gets a null
        // assetOrder, one ordered [b,a] keeps it. A type missing from the geometry always keeps
        // its order.
        object FramePayload(AquaViewMapDisplayFrameV1 frame) => ChunkPayload(
            "frame-" + frame.TimestepIndex,
            new
            {
                frame = frame with { LayerValues = Array.Empty<AquaViewMapDisplayLayerValues>() },
                layers = frame.LayerValues.Select(layer => PackLayer(
                    layer.ObjectTypeId,
                    layer.FieldId,
                    layer.Values,
                    layer.ValueStates,
                    layer.TypedValues,
                    layer.Unit,
                    orders.TryGetValue(layer.ObjectTypeId, out var order) && order.SequenceEqual(layer.AssetOrder)
                        ? null
                        : layer.AssetOrder)).ToArray()
            });
        // Output layers carry neither a unit nor an asset order.
        object OutputsPayload(MapDisplayExportPropertyFrame frame) => ChunkPayload(
            "outputs-" + frame.TimestepIndex,
            new
            {
                timestep = frame.TimestepIndex,
                layers = frame.LayerValues.Select(layer => PackLayer(
                    layer.ObjectTypeId,
                    layer.FieldId,
                    layer.Values,
                    layer.ValueStates,
                    layer.TypedValues,
                    null,
                    null)).ToArray()
            });
        var mapGeometry = ChunkPayload("geometry", Pack2D(data.Geometry));
        // A stream supplies 3D geometry through ReadGeometry3D; a null result leaves geometry3d
        // null in the payload.
        var geometry3D = data.Stream is null ? data.Geometry3D : data.Stream.ReadGeometry3D();
        var mapGeometry3D = geometry3D is null
            ? null
            : ChunkPayload("geometry3d", AquaViewMapDisplayPackedGeometry.Pack(geometry3D));
        // Keyed by timestep index; a repeated index throws from Add.
        var frames = new Dictionary<int, object>();
        var outputs = new Dictionary<int, object>();
        var propertyLocations = new Dictionary<string, int>(StringComparer.Ordinal);
        var stream = data.Stream;
        if (stream is not null)
        {
            // Each streamed item carries a frame and a property frame, which are written together.
            foreach (var item in stream.ReadFrames())
            {
                cancellation.ThrowIfCancellationRequested();
                frames.Add(item.Frame.TimestepIndex, FramePayload(item.Frame));
                outputs.Add(item.PropertyFrame.TimestepIndex, OutputsPayload(item.PropertyFrame));
            }
        }
        else
        {
            foreach (var frame in data.Frames)
            {
                frames.Add(frame.TimestepIndex, FramePayload(frame));
            }

            foreach (var frame in data.PropertyFrames)
            {
                outputs.Add(frame.TimestepIndex, OutputsPayload(frame));
            }
        }
        var properties = new List<object>();
        var propertyRows = stream?.ReadProperties()
            ?? data.PropertyAssets;
        // Chunk leaves a shorter last group; 300 rows become 128, 128 and 44 rows in properties-0,
        // properties-1 and properties-2.
        foreach (var chunk in propertyRows.Chunk(PropertyChunkSize))
        {
            cancellation.ThrowIfCancellationRequested();
            var schemas = new List<object>();
            var schemaIds = new Dictionary<string, int>(StringComparer.Ordinal);
            // ToArray runs this lambda before properties.Add below, so properties.Count here is
            // this chunk's index. A repeated asset key throws from Add.
            var chunkRows = chunk.Select(asset =>
            {
                propertyLocations.Add(asset.AssetKey, properties.Count);
                // Field values and missing states are blanked so that only the layout remains;
                // assets with identical layouts serialize to the same key and share one schema id
                // within the chunk.
                var sections = asset.ModelInputSections.Select(section => new
                {
                    name = section.Name,
                    fields = section.Fields.Select(field => field with
                    {
                        Value = null,
                        MissingState = ""
                    }).ToArray()
                }).ToArray();
                var schemaKey = JsonSerializer.Serialize(sections, Json);
                if (!schemaIds.TryGetValue(schemaKey, out var schemaId))
                {
                    schemaId = schemas.Count;
                    schemaIds.Add(schemaKey, schemaId);
                    schemas.Add(sections);
                }

                // Row layout: asset key, schema id, [value, missingState] pairs in
                // section-then-field order matching the schema, then the unavailable reason, the
                // pinned run summary and the run summary unavailable reason.
                return new object?[]
                {
                    asset.AssetKey,
                    schemaId,
                    asset.ModelInputSections.SelectMany(section => section.Fields).Select(field => new object?[]
                    {
                        field.Value,
                        field.MissingState
                    }).ToArray(),
                    asset.ModelInputUnavailableReason,
                    asset.RunSummaryPinned,
                    asset.RunSummaryUnavailableReason
                };
            }).ToArray();
            properties.Add(ChunkPayload("properties-" + properties.Count, new { schemas, data = chunkRows }));
        }
        // With a stream only, every geometry object must have exactly one property row, and the
        // counts must match.
        if (stream is not null
            && (propertyLocations.Count != data.Geometry.Objects.Count
                || data.Geometry.Objects.Any(asset => !propertyLocations.ContainsKey(asset.AssetKey))))
        {
            throw new InvalidOperationException("Map Display property catalog does not match the exported geometry.");
        }

        // Catalog rows follow geometry order; location is -1 when an asset has no property row,
        // which the check above rules out for streamed exports.
        var catalog = ChunkPayload("catalog", data.Geometry.Objects
            .Select(item => new object?[]
            {
                item.AssetKey,
                item.AssetId,
                item.ObjectTypeId,
                propertyLocations.TryGetValue(item.AssetKey, out var location) ? location : -1
            })
            .ToArray());
        // Each reference layer gets a chunk with a random name; otherLayers stays null when the
        // source is null.
        var otherLayers = (stream?.ReadOtherLayers() ?? data.OtherLayers)?.ToDictionary(
            item => item.Key,
            item => ChunkPayload("reference-" + Guid.NewGuid().ToString("N"), item.Value));
        cancellation.ThrowIfCancellationRequested();
        // The inline geometry, timestep and property fields are left null or empty; lazyData holds
        // the chunk references instead.
        var payload = new
        {
            key,
            dashboard = new
            {
                format = "aquaview-dashboard-data",
                schemaVersion = 2,
                dashboardId = request.DashboardId,
                dashboardTitle = request.DashboardTitle,
                projectCategory = request.ProjectCategory,
                exportedAtUtc = request.ExportedAtUtc,
                mapDisplay = new
                {
                    format = data.Format,
                    version = data.Version,
                    definition,
                    metadata = data.Metadata,
                    geometry = (object?)null,
                    geometry3d = (object?)null,
                    bundleTimeline = Array.Empty<object>(),
                    timesteps = Array.Empty<object>(),
                    propertyAssets = Array.Empty<object>(),
                    statistics = data.Statistics,
                    lazyData = new
                    {
                        dataPackage = "map-display-lazy-gzip-v1",
                        catalog,
                        geometry = mapGeometry,
                        geometry3d = mapGeometry3D,
                        frames,
                        outputs,
                        propertyChunks = properties,
                        otherLayers
                    }
                }
            },
            map = (object?)null,
            plot = (object?)null,
            table = (object?)null,
            mapStyles = new Dictionary<string, object[]>
            {
                ["Map Display"] = MapDisplayStyleLibraryService.ExportDashboardStyles(
                    request.ProjectFolder,
                    "Map Display")
            }
        };
        // Main script assigning the whole payload to window.__AquaViewStaticData.
        StaticAquaViewWebPackageWriter.WriteText(
            Path.Combine(folder, "assets/static-data.js"),
            "window.__AquaViewStaticData=" + JsonSerializer.Serialize(payload, Json) + ";");
    }

    /// <summary>
    /// Values are packed as little-endian doubles, 8 bytes each, so 3 values take 24 bytes. A null
    /// value becomes NaN, and a non-finite input value throws, so NaN in the bytes always means
    /// null.
    /// </summary>
    private static object PackLayer(
        int objectTypeId,
        string fieldId,
        IReadOnlyList<double?> values,
        IReadOnlyList<string> states,
        IReadOnlyList<object?> typedValues,
        object? unit,
        IReadOnlyList<string>? assetOrder)
    {
        var bytes = new byte[checked(values.Count * sizeof(double))];
        for (var i = 0; i < values.Count; i++)
        {
            var value = values[i];
            if (value is not null && !double.IsFinite(value.Value))
            {
                throw new InvalidOperationException("Map Display export contains a nonfinite result.");
            }

            BinaryPrimitives.WriteDoubleLittleEndian(bytes.AsSpan(i * sizeof(double)), value ?? double.NaN);
        }

        // States are dictionary-encoded in first-appearance order; ["ok","missing","ok"] becomes
        // names ["ok","missing"] and states [0,1,0]. The checked byte cast throws once there are
        // more than 256 distinct names.
        var stateNames = states.Distinct(StringComparer.Ordinal).ToArray();
        var stateIndexes = stateNames
            .Select((name, index) => (name, index))
            .ToDictionary(item => item.name, item => item.index, StringComparer.Ordinal);
        var packedStates = states.Select(state => checked((byte)stateIndexes[state])).ToArray();
        return new
        {
            objectTypeId,
            fieldId,
            unit,
            // Omitted when equal to the definition order.
            assetOrder,
            bytes,
            stateNames,
            states = packedStates,
            typedValues
        };
    }

    private static object Pack2D(AquaViewMapDisplayStaticGeometryV1 source)
    {
        // All 2D coordinates share one buffer at 16 bytes each, X then Y.
        var coordinateCount = source.Objects.Sum(item => item.Coordinates2D.Count);
        var bytes = new byte[checked(coordinateCount * 16)];
        var nextPoint = 0;
        // The lambda advances the captured nextPoint, so each object's start index depends on
        // ToArray visiting objects in order. Example: a first object with 3 points gets start 0
        // and count 3; the next starts at point 3, byte offset 48.
        var objects = source.Objects.Select(item =>
        {
            var point = nextPoint;
            foreach (var coordinate in item.Coordinates2D)
            {
                BinaryPrimitives.WriteDoubleLittleEndian(bytes.AsSpan(nextPoint * 16), coordinate.X);
                BinaryPrimitives.WriteDoubleLittleEndian(bytes.AsSpan(nextPoint * 16 + 8), coordinate.Y);
                nextPoint++;
            }

            return new object?[]
            {
                item.AssetKey,
                item.AssetId,
                item.ObjectTypeId,
                item.ObjectTypeName,
                item.Active,
                item.FromAssetKey,
                item.ToAssetKey,
                item.ConnectedAssetKeys,
                item.GeometryKind,
                point,
                item.Coordinates2D.Count,
                item.Dimensions,
                item.CrossSectionShape,
                item.CrossSectionProvenance,
                item.Provenance,
                item.Diagnostics,
                item.StaticAttributes
            };
        }).ToArray();
        // The geometry is copied with Objects emptied; objects and bytes replace it.
        return new
        {
            dataPackage = "map-display-2d-f64-v1",
            geometry = source with { Objects = Array.Empty<AquaViewMapDisplayGeometryObject>() },
            objects,
            bytes
        };
    }
}
