using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Info;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.AssetModule.Tests;

/// <summary>
/// A water project of its own with the registry's default layer names: fittings J1 (0,0) and
/// J2 (100,0) in "wFitting", and in "wPump" pump PU1 from J1 to J2 drawn backwards and pump PU2
/// from J1 to J2 drawn forwards; mains P1 along y=0 and P2 along y=50 in "wPressurizedMain".
/// </summary>
public sealed class NetworkToolsProject : IDisposable
{
    public NetworkToolsProject()
    {
        TestBootstrapper.Start();
        Folder = Path.Combine(Path.GetTempPath(), "cynetra-tools-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, "Tools.aprx"), "");
        Project.OpenAsync(Path.Combine(Folder, "Tools.aprx")).Wait();
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(Folder, "water.gdb"))));
        var builder = new SchemaBuilder(gdb);
        builder.Create(new FeatureClassDescription("wFitting", new[] { FieldDescription.CreateStringField("FacilityID", 20) },
            new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
        builder.Create(new FeatureClassDescription("wPump",
            new[] { FieldDescription.CreateStringField("FacilityID", 20), FieldDescription.CreateStringField("FromNodeId", 20), FieldDescription.CreateStringField("ToNodeId", 20) },
            new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        builder.Create(new FeatureClassDescription("wPressurizedMain", new[] { FieldDescription.CreateStringField("FacilityID", 20), new FieldDescription("Breaks", FieldType.Integer) },
            new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        builder.Create(new FeatureClassDescription("Breaks", new[] { FieldDescription.CreateStringField("BreakID", 20) },
            new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
        Assert.True(builder.Build());

        var fittings = gdb.OpenDataset<FeatureClass>("wFitting");
        Add(fittings, Point(0, 0), ("FacilityID", "J1"));
        Add(fittings, Point(100, 0), ("FacilityID", "J2"));
        Pumps = gdb.OpenDataset<FeatureClass>("wPump");
        Add(Pumps, Line(100, 0, 0, 0), ("FacilityID", "PU1"), ("FromNodeId", "J1"), ("ToNodeId", "J2"));
        Add(Pumps, Line(0, 0, 100, 0), ("FacilityID", "PU2"), ("FromNodeId", "J1"), ("ToNodeId", "J2"));
        Pipes = gdb.OpenDataset<FeatureClass>("wPressurizedMain");
        Add(Pipes, Line(0, 0, 100, 0), ("FacilityID", "P1"));
        Add(Pipes, Line(0, 50, 100, 50), ("FacilityID", "P2"));
        var breaks = gdb.OpenDataset<FeatureClass>("Breaks");
        Add(breaks, Point(20, 3), ("BreakID", "B1"));
        Add(breaks, Point(60, -4), ("BreakID", "B2"));
        Add(breaks, Point(50, 46), ("BreakID", "B3"));
        Add(breaks, Point(50, 200), ("BreakID", "B4"));

        var map = MapFactory.Instance.CreateMap("Network");
        foreach (var layer in new[] { "wFitting", "wPump", "wPressurizedMain", "Breaks" })
            LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>(layer), map, 0, layer);
        FrameworkApplication.Panes.CreateMapPaneAsync(map).Wait();

        Service = AssetService.GetInstance();
        Service.AssetRegInfo = new AssetRegInfo { AssetDataPath = Folder };
    }

    public string Folder { get; }
    public AssetService Service { get; }
    public FeatureClass Pumps { get; }
    public FeatureClass Pipes { get; }

    private static MapPoint Point(double x, double y) => MapPointBuilderEx.CreateMapPoint(x, y, SpatialReferences.WebMercator);

    private static Polyline Line(double x1, double y1, double x2, double y2) =>
        PolylineBuilderEx.CreatePolyline(new[] { Point(x1, y1), Point(x2, y2) }, SpatialReferences.WebMercator);

    private static void Add(FeatureClass featureClass, Geometry shape, params (string Field, object Value)[] values)
    {
        using var buffer = featureClass.CreateRowBuffer();
        foreach (var (field, value) in values) buffer[field] = value;
        buffer["SHAPE"] = shape;
        featureClass.CreateRow(buffer).Dispose();
    }

    public T Read<T>(FeatureClass featureClass, string id, Func<Feature, T> read)
    {
        using var cursor = featureClass.Search(new QueryFilter { WhereClause = "FacilityID = '" + id + "'" });
        Assert.True(cursor.MoveNext());
        return read((Feature)cursor.Current);
    }

    public void Dispose()
    {
        Service.AssetRegInfo = null;
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

[Collection("AssetModule")]
public class NetworkToolsTests
{
    [Fact]
    public async Task FixingPumpDirectionsFlipsOnlyTheLineDrawnFromItsToNode()
    {
        using var project = new NetworkToolsProject();
        using var form = new frmPumpValveDirection();

        Assert.True(await form.InitAsync(true));

        // PU1 now starts at its from node J1 (0,0); PU2 was already right and is left alone.
        MapPoint pu1Start = project.Read(project.Pumps, "PU1", f => ((Polyline)f.GetShape()).Points.First());
        MapPoint pu2Start = project.Read(project.Pumps, "PU2", f => ((Polyline)f.GetShape()).Points.First());
        Assert.Equal((0d, 0d), (pu1Start.X, pu1Start.Y));
        Assert.Equal((0d, 0d), (pu2Start.X, pu2Start.Y));
    }

    [Fact]
    public async Task BreakHistoryCountsEachBreakOnItsNearestPipeWithinTheDistance()
    {
        using var project = new NetworkToolsProject();
        using var form = new frmGeoBreakHistory();
        Assert.True(await form.InitAsync());

        var result = await form.AssignBreaksAsync("Breaks", 10, "Breaks");

        // B1 and B2 lie near P1, B3 near P2; B4 is 150 away from any pipe.
        Assert.Equal((4, 3), result);
        Assert.Equal(2, project.Read(project.Pipes, "P1", f => Convert.ToInt32(f["Breaks"])));
        Assert.Equal(1, project.Read(project.Pipes, "P2", f => Convert.ToInt32(f["Breaks"])));
    }
}
