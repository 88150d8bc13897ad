/*
 * Tests the flood viewer export package service, which turns a FloodViewerExportSnapshotV1 of JSON
 * elements into a static folder. The folder holds index.html, scripts under assets, data/mesh.js,
 * one data/frames/frame-NNNNNN.js per frame, data/network/layer-NNN.js per network layer, and
 * flood-viewer-manifest.json. Each data file is a script that assigns into
 * window.__AquaViewStaticFloodChunks, and the index loads classic deferred scripts rather than
 * modules. Snapshot builds a consistent input in which all parts share one export id and geometry
 * id, and each frame's index matches its position. The tests check that a repeat export replaces
 * the service's own package, and that a foreign folder or an inconsistent snapshot is refused
 * without writing.
 */
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AquaView.WebHost;
using Xunit;

namespace CyneTra.AquaView.WebHost.Tests;

public sealed class FloodViewerExportTests : IDisposable
{
    /// <summary>
    /// A unique GUID folder per test instance keeps parallel tests apart. Dispose removes
    /// everything the exports created.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "aquaview-flood-export-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_root)) Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public void ExportWritesStaticShellChunksAndManifestAndReplacesItsOwnPackage()
    {
        var destination = Path.Combine(_root, "viewer");

        // Exports twice to the same folder, first with two frames and then with one. The second
        // package must replace the first rather than merge into it.
        var result = new FloodViewerExportPackageService().Export(destination, Snapshot(frameCount: 2));
        var second = new FloodViewerExportPackageService().Export(destination, Snapshot(frameCount: 1));

        Assert.Equal(Path.Combine(destination, "index.html"), result.IndexPath);
        var index = File.ReadAllText(second.IndexPath);
        Assert.Contains("window.__AquaViewExportedFloodViewer=true", index);
        Assert.Contains("<script defer src=\"./assets/static-flood-bootstrap.js\"></script><script defer src=\"./assets/index-static.js\"></script>", index);
        Assert.DoesNotContain("type=\"module\"", index);
        Assert.True(File.Exists(Path.Combine(destination, "assets", "index-static.js")));
        // Only the static entry script is expected in assets, and index.js must not be present.
        Assert.False(File.Exists(Path.Combine(destination, "assets", "index.js")));
        Assert.StartsWith("window.__AquaViewStaticFloodChunks.mesh=", File.ReadAllText(Path.Combine(destination, "data", "mesh.js")));
        Assert.True(File.Exists(Path.Combine(destination, "data", "frames", "frame-000000.js")));
        // frame-000001.js existed only in the two-frame export, so its absence shows that files
        // from the earlier package are removed.
        Assert.False(File.Exists(Path.Combine(destination, "data", "frames", "frame-000001.js")));
        Assert.StartsWith("window.__AquaViewStaticFloodChunks.network[0]=", File.ReadAllText(Path.Combine(destination, "data", "network", "layer-000.js")));
        using var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(destination, "flood-viewer-manifest.json")));
        // The manifest describes the second export, which has one frame.
        Assert.Equal(1, manifest.RootElement.GetProperty("frameCount").GetInt32());
        // Only the viewer folder remains under the root, so no side folder is left behind by the
        // replacement.
        Assert.Single(Directory.GetDirectories(_root));
    }

    [Fact]
    public void ExportRefusesForeignFolderAndInconsistentSnapshotWithoutWriting()
    {
        var foreign = Path.Combine(_root, "foreign");
        Directory.CreateDirectory(foreign);
        File.WriteAllText(Path.Combine(foreign, "notes.txt"), "keep");
        var service = new FloodViewerExportPackageService();

        // The folder holds a file the service did not write, so exporting into it must throw and
        // leave notes.txt untouched.
        Assert.Throws<InvalidOperationException>(() => service.Export(foreign, Snapshot(frameCount: 1)));
        // Reversing a two-frame snapshot's frames puts frameIndex 1 at position 0. The service has
        // to detect this as an identity mismatch.
        var broken = Snapshot(frameCount: 2) with { Frames = Snapshot(frameCount: 2).Frames.Reverse().ToArray() };
        var error = Assert.Throws<InvalidOperationException>(() => service.Export(Path.Combine(_root, "new"), broken));

        Assert.Equal("keep", File.ReadAllText(Path.Combine(foreign, "notes.txt")));
        Assert.Equal("Frame identity/count mismatch.", error.Message);
        // The inconsistent snapshot is rejected before the destination folder is even created.
        Assert.False(Directory.Exists(Path.Combine(_root, "new")));
        // Only the foreign folder exists under the root, confirming that neither failed export
        // wrote anything.
        Assert.Single(Directory.GetDirectories(_root));
    }

    /// <summary>
    /// Packs the floats as raw bytes in the machine's byte order, 4 bytes each, then base64-encodes
    /// them. For example, Floats(12f) gives 4 bytes and an 8-character string.
    /// </summary>
    private static string Floats(params float[] values)
    {
        var bytes = new byte[values.Length * 4];
        // BlockCopy counts bytes, not elements, which is why the length is values.Length * 4.
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return Convert.ToBase64String(bytes);
    }

    private static JsonElement Element(object value) => JsonSerializer.SerializeToElement(value);

    private static FloodViewerExportSnapshotV1 Snapshot(int frameCount)
    {
        const string exportId = "export-1";
        const string geometryId = "geometry-1";
        // Each label is "0:" plus the two-digit index, so two frames give 0:00 and 0:01. The same
        // array fills every timeline label list and each frame's timestamp.
        var labels = Enumerable.Range(0, frameCount).Select(i => $"0:{i:00}").ToArray();
        var style = new { fillColor = "#336699" };
        // totalFrames and elapsedHours follow frameCount so the bootstrap agrees with the frames
        // array. The {index6} pattern matches the six-digit frame file names asserted above.
        var bootstrap = Element(new
        {
            format = "aquaview-flood-viewer-export",
            version = 1,
            exportId,
            geometryId,
            exportedAtUtc = "2026-01-01T00:00:00Z",
            meshCount = 1,
            totalFrames = frameCount,
            globalMaxDepth = 0.5,
            bounds = new { minLon = 10.0, minLat = 50.0, maxLon = 10.1, maxLat = 50.1 },
            model = new { name = "Model", scenarioName = "Base" },
            timeline = new { labels, clockLabels = labels, dateTimeLabels = labels, elapsedHours = Enumerable.Range(0, frameCount).Select(i => (double)i).ToArray() },
            graph = new { },
            defaults = new { },
            presets = Array.Empty<object>(),
            chunks = new
            {
                mesh = "./data/mesh.js",
                framePattern = "./data/frames/frame-{index6}.js",
                walls = (string?)null,
                network = new[] { new { path = "./data/network/layer-000.js", id = "pipes", label = "Pipes", geometryKind = "line", style } }
            }
        });
        // The polygon has four points, the last repeating the first, and ringOffsets is a single
        // unsigned 0 stored in 4 bytes. Mesh id 7 is the only cell, matching meshCount 1.
        var mesh = Element(new
        {
            format = "aquaview-flood-viewer-mesh",
            version = 1,
            exportId,
            geometryId,
            meshCount = 1,
            meshIds = new[] { 7 },
            polygonCoords = Floats(10f, 50f, 10.1f, 50f, 10.1f, 50.1f, 10f, 50f),
            centroidCoords = Floats(10.05f, 50.03f),
            elevations = Floats(12f),
            maxDepths = Floats(0.5f),
            ringOffsets = Convert.ToBase64String(BitConverter.GetBytes(0u))
        });
        // Frame i has depth 0.25 × i, so frame 0 is dry and frame 1 is 0.25. Every other per-cell
        // array holds a single zero.
        var frames = Enumerable.Range(0, frameCount).Select(i => Element(new
        {
            format = "aquaview-flood-viewer-frame",
            version = 1,
            exportId,
            frameIndex = i,
            meshCount = 1,
            geometryId,
            timestamp = labels[i],
            depths = Floats(0.25f * i),
            velocities = Floats(0f),
            angles = Floats(0f),
            outflows = Floats(0f),
            infiltrations = Floats(0f),
            rainfalls = Floats(0f),
            evaporations = Floats(0f)
        })).ToArray();
        // Ordinal 0 matches layer-000.js in the bootstrap and network[0] in the written script.
        // The style object is shared with the bootstrap entry.
        var network = Element(new
        {
            format = "aquaview-flood-viewer-network-layer",
            version = 1,
            exportId,
            ordinal = 0,
            id = "pipes",
            label = "Pipes",
            geometryKind = "line",
            style,
            geoJson = new
            {
                type = "FeatureCollection",
                features = new[] { new { type = "Feature", geometry = new { type = "LineString", coordinates = new[] { new[] { 10.0, 50.0 }, new[] { 10.1, 50.1 } } } } }
            }
        });
        return new FloodViewerExportSnapshotV1(bootstrap, mesh, frames, new[] { network }, null);
    }
}
