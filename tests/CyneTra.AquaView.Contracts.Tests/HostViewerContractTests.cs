/*
 * Exercises the viewer-side contracts: settings parsed from a host message, the scenario manifest
 * reader, run and asset checks for Map Display graph requests, and the packing of 3D geometry into
 * tables. Each test builds its input inline and checks the normalised result.
 */
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;
using Xunit;

namespace CyneTra.AquaView.Contracts.Tests;

public class HostViewerContractTests
{
    [Fact]
    public void ViewerSettingsFromHostMessageAreUnwrappedAndNormalized()
    {
        using var document = JsonDocument.Parse(
            """{"type":"saveViewerSettings","settings":{"basemap":"","camera":{"longitude":200,"latitude":10,"zoom":30,"bearing":0,"pitch":-5},"crossSection":{"leftBuffer":-10}}}""");

        // The settings object is taken from the message's "settings" property and brought into
        // range: longitude 200 becomes 180, zoom 30 becomes 24, pitch -5 becomes 0, a left buffer
        // of -10 becomes 10 and a blank basemap becomes "world-street".
        var settings = AquaViewViewerSettingsProtocol.ParseHostMessage(document.RootElement);

        Assert.Equal("world-street", settings.Basemap);
        Assert.Equal(180, settings.Camera!.Longitude);
        Assert.Equal(24, settings.Camera.Zoom);
        Assert.Equal(0, settings.Camera.Pitch);
        Assert.Equal(10, settings.CrossSection.LeftBuffer);
    }

    [Fact]
    public void ScenarioManifestFillsBlankNamesWithDefaults()
    {
        // Property names match without regard to case ("FloodDataFile"). An unknown version is
        // replaced by CurrentVersion, a blank scenario name becomes "Base", a missing network file
        // defaults to "network.json", and a blank tiles path is derived from the root, giving
        // Dem\tiles.
        var manifest = AquaViewScenarioManifest.ParseJson(
            """{"version":9,"scenarioName":" ","FloodDataFile":"flood.json","terrain":{"rootPath":"Dem","tilesPath":""}}""");

        Assert.Equal(AquaViewScenarioManifest.CurrentVersion, manifest.Version);
        Assert.Equal("Base", manifest.ScenarioName);
        Assert.Equal("flood.json", manifest.FloodData);
        Assert.Equal("network.json", manifest.NetworkData);
        Assert.Equal(@"Dem\tiles", manifest.Terrain.Tiles);
    }

    [Fact]
    public void AssetGraphRequestChecksRunCurrencyAssetKeyAndSupportedType()
    {
        var current = new AquaViewMapDisplayRunMetadataV1(
            "aquaview-map-display", 1, "p 1", "water", "s", "Base", "r", "rev", "g", DateTimeOffset.UtcNow, "ready",
            [new AquaViewMapDisplayTimestep(0, DateTimeOffset.UtcNow, "0:00", 0)], null, 0, 0,
            [new AquaViewMapDisplayObjectCapability(3, "Pipe", 1, true)], [],
            new AquaViewMapDisplayStaleDetection("f", DateTimeOffset.UtcNow), []);
        var run = new AquaViewMapDisplayRunRequestV1("aquaview-map-display", 1, "p 1", " Water ", "s", "r", "rev", "g");
        // The key percent-encodes each part and lowercases the trimmed domain: "p 1" gives p%201,
        // " Water " gives water, and the pipe in "A|1" gives A%7C1, so it cannot be mistaken for
        // the separator.
        var key = AquaViewMapDisplayAssetKey.Create("p 1", " Water ", 3, "A|1");

        Assert.Equal("v1|p:p%201|d:water|t:3|a:A%7C1", key);
        // The run's domain " Water " still matches the metadata's "water". Validate returns null
        // when every check passes and a message otherwise: a stale run revision, an asset id that
        // disagrees with the key, or an unsupported contract version.
        Assert.Null(new AquaViewMapDisplayAssetGraphRequest(run, key, "A|1", 3, "flow").Validate(current));
        Assert.StartsWith("Map Display project", new AquaViewMapDisplayAssetGraphRequest(run with { RunRevision = "old" }, key, "A|1", 3, "flow").Validate(current));
        Assert.StartsWith("The graph asset identity", new AquaViewMapDisplayAssetGraphRequest(run, key, "B", 3, "flow").Validate(current));
        Assert.StartsWith("Unsupported", AquaViewMapDisplayContractValidator.ValidateRunRequest(run with { Version = 2 }, current));
    }

    [Fact]
    public void PackedGeometryInternsKeysAndStoresPointsAsDoubles()
    {
        var source = new AquaViewMapDisplayStaticGeometry3DV1(
            "aquaview-map-display", 1, "p", "sewer", "s", "r", "rev", "g",
            new AquaViewMapDisplayCoordinateReference(4326, "model", "degree", "m", "ok", "none"), "m", "m", "absolute", "rim",
            [new AquaViewMapDisplaySewerJunction3D("J1", "J1", new AquaViewMapDisplayPoint3D(1, 2, 3), 5, "model", [])],
            [new AquaViewMapDisplaySewerConduit3D("C1", "C1", "J1", "J2", [new AquaViewMapDisplayPoint3D(4, 5, 6), new AquaViewMapDisplayPoint3D(7, 8, 9)], 0.3, "circular", "model", [])],
            [], ["J1", "C1"], [],
            WaterNodes: [new AquaViewMapDisplayWaterNode3D("N1", "N1", "junction", new AquaViewMapDisplayPoint3D(10, 11, 12), true)]);

        // Strings are interned in order of first use: J1 (id and name), C1, the conduit's end node
        // J2, N1 and the node kind "junction". Points are numbered across junctions, conduits and
        // water nodes, so the water node's point is index 3. Each point takes 24 bytes, three
        // doubles, so its z of 12 sits at byte 3*24+16. Rows move out of the header, and empty
        // tables such as otherNodes are left out.
        var packed = AquaViewMapDisplayPackedGeometry.Pack(source);

        Assert.Equal(AquaViewMapDisplayPackedGeometry.Encoding, packed.GeometryEncoding);
        Assert.Equal(new[] { "J1", "C1", "J2", "N1", "junction" }, packed.Strings);
        Assert.Equal(new object[] { 0, 0, 0, 5.0, "model", source.Junctions[0].Diagnostics }, packed.Tables["junctions"][0]);
        Assert.Equal(new object[] { 1, 1, 0, 2, 1, 2 }, packed.Tables["conduits"][0].Take(6));
        Assert.Equal(3, packed.Tables["waterNodes"][0][3]);
        Assert.False(packed.Tables.ContainsKey("otherNodes"));
        Assert.Equal(4 * 24, packed.Coordinates.Length);
        Assert.Equal(12.0, BitConverter.ToDouble(packed.Coordinates, 3 * 24 + 16));
        Assert.Empty(packed.Header.Junctions);
        Assert.Null(packed.Header.WaterNodes);
    }
}
