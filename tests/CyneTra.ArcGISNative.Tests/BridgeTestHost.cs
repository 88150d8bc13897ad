/*
 * Builds a throwaway ArcGIS project in a unique temporary folder for the bridge tests. The project
 * holds a file geodatabase with a Pipes feature class of two Web Mercator polylines and a Readings
 * table. A Network map with Pipes as its top layer is opened in a map pane, making it the active
 * view. The constructor must run in order: open the project, build the schema, write rows, then
 * create the map and pane. Tests drive the bridge through Invoke and Succeed and obtain references
 * from the listing tools.
 */
using System.Text.Json;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;
using Xunit;


namespace CyneTra.ArcGISNative.Tests;

/// <summary>
/// Opens a fresh project with a geodatabase (a Pipes feature class and a Readings table), a map
/// "Network" showing Pipes in the active view, and drives the bridge as the add-in does.
/// </summary>
public sealed class BridgeTestHost : IDisposable
{
    public BridgeTestHost()
    {
        // A GUID in "N" format gives each host its own folder, so separate hosts never share
        // files.
        Folder = Path.Combine(Path.GetTempPath(), "arcgis-bridge-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        // An empty .aprx file is written first so OpenAsync has a file at the path it opens.
        File.WriteAllText(Path.Combine(Folder, "Test.aprx"), "");
        Project.OpenAsync(Path.Combine(Folder, "Test.aprx")).Wait();
        GdbPath = Path.Combine(Folder, "water.gdb");
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(GdbPath)));
        var builder = new SchemaBuilder(gdb);
        builder.Create(new FeatureClassDescription("Pipes", new[] { FieldDescription.CreateStringField("PIPE_ID", 20), new FieldDescription("DIAMETER", FieldType.Double) }, new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        builder.Create(new TableDescription("Readings", new[] { FieldDescription.CreateStringField("PIPE_ID", 20) }));
        // Build returns false if any schema step failed; asserting it stops the setup before rows
        // are written.
        Assert.True(builder.Build());
        var pipes = gdb.OpenDataset<FeatureClass>("Pipes");
        // P1 runs from (0,0) to (100,0) with diameter 100. P2 runs from (100,0) to (100,50) with
        // diameter 200. The two pipes share the point (100,0).
        AddPipe(pipes, "P1", 100, 0, 0, 100, 0);
        AddPipe(pipes, "P2", 200, 100, 0, 100, 50);
        Map = MapFactory.Instance.CreateMap("Network");
        // Index 0 puts the layer at the top of the map.
        Pipes = LayerFactory.Instance.CreateFeatureLayer(pipes, Map, 0, "Pipes");
        // Opening a pane for the map makes it the active map view.
        FrameworkApplication.Panes.CreateMapPaneAsync(Map).Wait();
    }

    public string Folder { get; }
    public string GdbPath { get; }
    public Map Map { get; }
    public FeatureLayer Pipes { get; }
    /// <summary>
    /// The catalog file path points into the temp folder and the host never writes it.
    /// </summary>
    public ArcGisBridgeService Bridge { get; } = new(Path.Combine(Path.GetTempPath(), "no-catalog.json"));

    private static void AddPipe(FeatureClass pipes, string id, double diameter, double x1, double y1, double x2, double y2)
    {
        using var buffer = pipes.CreateRowBuffer();
        buffer["PIPE_ID"] = id;
        buffer["DIAMETER"] = diameter;
        buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(x1, y1), MapPointBuilderEx.CreateMapPoint(x2, y2) }, SpatialReferences.WebMercator);
        // The returned row is disposed at once; only the stored record matters.
        pipes.CreateRow(buffer).Dispose();
    }

    /// <summary>
    /// Blocks until the bridge answers, with no cancellation possible. The arguments object is
    /// serialised to JSON first.
    /// </summary>
    public ArcGisBridgeResult Invoke(string tool, object arguments, Action<ArcGisNativeUpdate>? update = null) =>
        Bridge.InvokeAsync(tool, JsonSerializer.SerializeToElement(arguments), CancellationToken.None, update).GetAwaiter().GetResult();

    /// <summary>Runs the tool, expects success and returns its result as JSON.</summary>
    public JsonElement Succeed(string tool, object arguments)
    {
        var result = Invoke(tool, arguments);
        // On failure the message carries the outcome, the bridge error and the serialised result.
        Assert.True(result.Outcome == "succeeded", $"{tool}: {result.Outcome} {result.BridgeError?.Message} {JsonSerializer.Serialize(result.Result)}");
        return JsonSerializer.SerializeToElement(result.Result);
    }

    /// <summary>The reference the bridge issues for a layer or table of the Network map, found by name.</summary>
    public string LayerRef(string name) =>
        Succeed("list_layers", new { }).GetProperty("items").EnumerateArray().First(item => item.GetProperty("name").GetString() == name).GetProperty("memberRef").GetString()!;

    /// <summary>
    /// Returns the reference of the first map that list_maps reports.
    /// </summary>
    public string MapRef() => Succeed("list_maps", new { }).GetProperty("items")[0].GetProperty("mapRef").GetString()!;

    public void Dispose()
    {
        // An IOException while deleting is ignored, so the test does not fail; the folder may then
        // be left behind.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
