/*
 * Exercises the dashboard export package service end to end inside a per-instance temporary
 * folder. Each test builds a DashboardExportPackageRequest, runs Export, then reads index.html,
 * assets/static-data.js and dashboard-manifest.json back from disk. The static data script is one
 * assignment to window.__AquaViewStaticData, so the tests strip that prefix and the trailing
 * semicolon and parse the rest as JSON. The map display case also decodes a lazily loaded chunk
 * script whose payload is base64 of gzip-compressed JSON. The style library test drives Write,
 * Read and ExportDashboardStyles against the same root and relies on Write's revision check to
 * refuse outdated writes.
 */
using System.IO.Compression;
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AquaView.WebHost;
using Xunit;

namespace CyneTra.AquaView.WebHost.Tests;

public sealed class DashboardExportTests : IDisposable
{
    /// <summary>
    /// The GUID in "N" form (32 hex digits, no dashes) gives every test instance its own folder, so
    /// parallel tests never share or delete each other's files. The same path also serves as the
    /// style library root.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "aquaview-dashboard-export-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Guarded because a test that fails before writing leaves no folder. The recursive delete
        // removes the whole export tree along with any saved styles.
        if (Directory.Exists(_root)) Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public void DashboardPackageHoldsShellDataAndManifest()
    {
        // Collects every percent sent through the progress callback so the last assertion can
        // check the order in which they were reported.
        var progress = new List<int>();
        // The title deliberately contains angle brackets, and the index assertion expects them
        // HTML-escaped. The anonymous data object is expected back unchanged under dashboard.data
        // in the static data script.
        var request = new DashboardExportPackageRequest(
            Path.Combine(_root, "dashboard"), "water-valve-criticality", "Valve <Criticality>", "Water", _root,
            new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), new { valves = new[] { new { id = "V1", critical = true } } });

        var result = new DashboardExportPackageService().Export(request, (_, percent) => progress.Add(percent));

        var index = File.ReadAllText(result.IndexPath);
        Assert.Contains("<title>Valve &lt;Criticality&gt;</title>", index);
        // Both scripts are deferred and keep document order, with the data script first, so the
        // data global exists before the shell script runs.
        Assert.Contains("<script defer src=\"./assets/static-data.js\"></script><script defer src=\"./assets/index-static.js\"></script>", index);
        var data = File.ReadAllText(Path.Combine(result.OutputFolder, "assets", "static-data.js"));
        Assert.StartsWith("window.__AquaViewStaticData=", data);
        // Removing the assignment prefix and the trailing semicolon leaves plain JSON for
        // JsonDocument.
        using var payload = JsonDocument.Parse(data.Substring("window.__AquaViewStaticData=".Length).TrimEnd(';'));
        var dashboard = payload.RootElement.GetProperty("dashboard");
        Assert.Equal("water-valve-criticality", dashboard.GetProperty("dashboardId").GetString());
        Assert.Equal("V1", dashboard.GetProperty("data").GetProperty("valves")[0].GetProperty("id").GetString());
        using var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(result.OutputFolder, "dashboard-manifest.json")));
        Assert.Equal("index.html", manifest.RootElement.GetProperty("entryPoint").GetString());
        // The list equals its own sorted copy only if the percentages never went down. An empty
        // list would also pass.
        Assert.Equal(progress.OrderBy(value => value), progress);
    }

    [Fact]
    public void MapDisplayPackageWritesLazyGzipChunksAndSavedStyles()
    {
        // Saves a named style under the same root before exporting. The package is then expected
        // to embed it under mapStyles, keyed by the dashboard title "Map Display".
        MapDisplayStyleLibraryService.Write(_root, JsonDocument.Parse("""{"name":"Pressure","style":{"ramp":"blue"}}""").RootElement);
        var now = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var metadata = new AquaViewMapDisplayRunMetadataV1(
            "aquaview-map-display", 1, "p", "water", "s", "Base", "r", "rev", "g", now, "ready",
            [new AquaViewMapDisplayTimestep(0, now, "0:00", 0)], null, 0, 0,
            [new AquaViewMapDisplayObjectCapability(3, "Pipe", 2, true)], [],
            new AquaViewMapDisplayStaleDetection("f", now), []);
        // Builds a two-point line object of type 3 keyed "key-" plus the id. x sets the first
        // longitude, and the second point lies 0.01 further in both axes, so P1 spans 10 to 10.01.
        AquaViewMapDisplayGeometryObject Pipe(string id, double x) => new(
            "key-" + id, id, 3, "Pipe", true, null, null, [], "line",
            [new AquaViewMapDisplayPoint2D(x, 50), new AquaViewMapDisplayPoint2D(x + 0.01, 50.01)], [], null, null, "model", []);
        var geometry = new AquaViewMapDisplayStaticGeometryV1(
            "aquaview-map-display", 1, "p", "water", "s", "r", "rev", "g",
            new AquaViewMapDisplayCoordinateReference(4326, "model", "degree", "m", "ok", "none"), "m", "m",
            [Pipe("P1", 10), Pipe("P2", 10.02)], ["key-P1", "key-P2"], [new AquaViewMapDisplayTypeRange(3, 0, 2)], []);
        // One value per key: P1 carries 1.5 with status valid, and P2 carries null with status
        // missing. The export therefore has to carry a null value through.
        var layer = new AquaViewMapDisplayLayerValues(3, "flow", new AquaViewMapDisplayUnit("flow", "L/s", "SI"), ["key-P1", "key-P2"], [1.5, null], ["valid", "missing"]);
        var frame = new AquaViewMapDisplayFrameV1("aquaview-map-display", 1, "p", "water", "export", 0, "s", "r", "rev", "g", 0, now, [layer], []);
        var data = new MapDisplayExportData(new { objectLayers = Array.Empty<object>() }, metadata, geometry, null!, [frame],
            [new MapDisplayExportPropertyFrame(0, [MapDisplayExportPropertyLayer.FromLayer(layer)])], [], []);
        // Same request shape as the plain dashboard, but the data is MapDisplayExportData. The
        // assertions below expect the lazy gzip layout under dashboard.mapDisplay.lazyData for
        // this kind of data.
        var request = new DashboardExportPackageRequest(Path.Combine(_root, "map"), "map-display", "Map Display", "Water", _root, DateTime.UtcNow, data);

        var result = new DashboardExportPackageService().Export(request);

        var script = File.ReadAllText(Path.Combine(result.OutputFolder, "assets", "static-data.js"));
        using var payload = JsonDocument.Parse(script.Substring("window.__AquaViewStaticData=".Length).TrimEnd(';'));
        var lazy = payload.RootElement.GetProperty("dashboard").GetProperty("mapDisplay").GetProperty("lazyData");
        Assert.Equal("map-display-lazy-gzip-v1", lazy.GetProperty("dataPackage").GetString());
        Assert.Equal("Pressure", payload.RootElement.GetProperty("mapStyles").GetProperty("Map Display")[0].GetProperty("name").GetString());
        var catalogRef = lazy.GetProperty("catalog");
        var chunk = File.ReadAllText(Path.Combine(result.OutputFolder, catalogRef.GetProperty("asset").GetString()!));
        // A chunk file is a call to window.__AquaViewMapDisplayChunk with the JSON-quoted key and
        // a quoted base64 string. Serializing the key reproduces the exact quoting, so the prefix
        // can be matched literally.
        var prefix = "window.__AquaViewMapDisplayChunk(" + JsonSerializer.Serialize(catalogRef.GetProperty("key").GetString()) + ",\"";
        Assert.StartsWith(prefix, chunk);
        // Keeps only the text between the payload's opening quote and the closing three
        // characters: quote, parenthesis, semicolon.
        var base64 = chunk.Substring(prefix.Length, chunk.Length - prefix.Length - "\");".Length);
        using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress);
        using var catalog = JsonDocument.Parse(new StreamReader(gzip).ReadToEnd());
        // The first item of the catalog's second entry must be key-P2, showing that the geometry's
        // object order survives compression.
        Assert.Equal("key-P2", catalog.RootElement[1][0].GetString());
        // Frame 0 must appear in the lazy frame index, and the asset it names must exist on disk.
        Assert.True(File.Exists(Path.Combine(result.OutputFolder, lazy.GetProperty("frames").GetProperty("0").GetProperty("asset").GetString()!)));
        Assert.True(File.Exists(Path.Combine(result.OutputFolder, "dashboard-manifest.json")));
    }

    [Fact]
    public void StyleLibrarySavesListsAndRefusesStaleRevision()
    {
        // Clone detaches the element from its JsonDocument, which is never disposed here, so the
        // element stays valid after parsing.
        JsonElement Args(string json) => JsonDocument.Parse(json).RootElement.Clone();

        var created = MapDisplayStyleLibraryService.Write(_root, Args("""{"name":"Flows","style":{"color":"#112233"}}"""));
        // The payload is serialized with default options, so the property keeps its PascalCase
        // name Revision.
        var revision = JsonSerializer.SerializeToElement(created.Payload).GetProperty("Revision").GetString();
        var updated = MapDisplayStyleLibraryService.Write(_root, Args($$"""{"name":"Flows","style":{"color":"#445566"},"expectedRevision":"{{revision}}"}"""));
        // Reuses the first revision after the update has replaced it. The write must be refused as
        // a conflict and return the stored style (#445566), not the one sent.
        var stale = MapDisplayStyleLibraryService.Write(_root, Args($$"""{"name":"Flows","style":{"color":"#000000"},"expectedRevision":"{{revision}}"}"""));
        var list = MapDisplayStyleLibraryService.Read(_root, Args("{}"));
        var missing = MapDisplayStyleLibraryService.Read(_root, Args("""{"name":"Other"}"""));
        // A name containing a parent-directory segment must be refused as invalid-request instead
        // of being written outside the library.
        var invalid = MapDisplayStyleLibraryService.Write(_root, Args("""{"name":"../x","style":{}}"""));
        // Exactly one style is expected. This shows the update replaced Flows instead of adding a
        // second entry, and the refused writes stored nothing.
        var exported = MapDisplayStyleLibraryService.ExportDashboardStyles(_root, "Map Display");

        Assert.Equal("success", created.Outcome);
        Assert.Equal("success", updated.Outcome);
        Assert.Equal("conflict", stale.Outcome);
        Assert.Equal("#445566", JsonSerializer.SerializeToElement(stale.Payload).GetProperty("Style").GetProperty("color").GetString());
        Assert.Equal("Flows", JsonSerializer.SerializeToElement(list.Payload).GetProperty("styles")[0].GetProperty("Name").GetString());
        Assert.Equal("not-found", missing.Outcome);
        Assert.Equal("invalid-request", invalid.Outcome);
        Assert.Single(exported);
    }
}
