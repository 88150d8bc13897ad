using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// Pipe isolation, pipe geometry and node elevations through their ModelModule entries, on a
/// line of pipes between two reservoirs, three of them drawn in the host's map beside the twin.
/// </summary>
public class IsolationTwoDTests
{
    const string Line = @"[JUNCTIONS]
 J1  10  5
 J2  12  3
 J3  11  2
[RESERVOIRS]
 R1  60
 R2  60
[PIPES]
 P1  R1  J1  1000  300  100
 P2  J1  J2  500   200  100
 P3  J2  J3  500   200  100
 P4  J3  R2  500   200  100
[COORDINATES]
 R1  -100  0
 J1  0     0
 J2  100   0
 J3  200   0
 R2  300   0
[END]
";

    static MapPoint At(double x) => MapPointBuilderEx.CreateMapPoint(x, 0, SpatialReferences.WebMercator);
    static Polyline Pipe(double from, double to) => PolylineBuilderEx.CreatePolyline(new[] { At(from), At(to) }, SpatialReferences.WebMercator);
    static readonly (string, string, Geometry)[] Pipes = { ("Pipe", "P1", Pipe(-100, 0)), ("Pipe", "P2", Pipe(0, 100)), ("Pipe", "P3", Pipe(100, 200)) };

    [Fact]
    public void IsolatingAPipeClosesTheValvesOnEitherSideAndCutsOffThePipesBetween()
    {
        Valved();
        IsolationInfo? info = null;

        // As the Data Explorer's isolation analysis publishes it.
        Drive(() => PublishedCommandTests.Publish(new CyneTra.Core.Water.ModelCmdInfo { ModelCmdType = CyneTra.Core.Water.ModelCmdType.Isolation }), On("frmIsolation", f => { info = Field<IsolationInfo>(f, "m_pInfo"); info.TargetPipe = "P2"; Press(f, "btnIsolate"); }),
            On("frmIsolation", f => f.Close(), _ => info!.IsolatedPipes != null));

        // The valves are named by their object IDs in the valve layer: V1 is 1, V2 is 2.
        Assert.Equal(new[] { "1", "2" }, info!.ClosedValves.OrderBy(v => v));
        Assert.Equal(new[] { "P1", "P2", "P3" }, info.IsolatedPipes.OrderBy(p => p));
        Assert.Equal(1, info.IsolatedCustomers);
    }

    [Fact]
    public async Task IsolatingAPipeOnALoopWithoutValvesTracesEachPipeOnce()
    {
        // P1, P2 and P3 close a loop; the one valve stands off it.
        Drawn(Pipes.Take(2).Append(("Pipe", "P3", PolylineBuilderEx.CreatePolyline(new[] { At(100), MapPointBuilderEx.CreateMapPoint(0, 100, SpatialReferences.WebMercator), At(-100) }, SpatialReferences.WebMercator)))
            .Append(("Valve", "V1", MapPointBuilderEx.CreateMapPoint(0, 500, SpatialReferences.WebMercator))).ToArray());
        AssetService.GetInstance().AssetRegInfo.IsolationValveLayer = "Valve";

        var isolated = await Task.Run(() => IsolationUtl.IsolateSinglePipeAsync("P2")).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Contains("P3", isolated);
    }

    [Fact]
    public async Task ValveCriticalityCutsAPipeWithTwoValvesIntoThreePiecesInARow()
    {
        Drawn(Pipes.Append(("Valve", "V1", At(30))).Append(("Valve", "V2", At(60))).Append(("Customer", "C1", At(150))).ToArray());
        var regInfo = AssetService.GetInstance().AssetRegInfo;
        (regInfo.IsolationValveLayer, regInfo.IsolationValveIDFld, regInfo.IsolationCustomerLayer) = ("Valve", "ASSETID", "Customer");

        var (result, _) = await ValveCriticalityExecutionService.RunAsync(regInfo, new CyneTra.Core.Water.OptionBreakConsequence());

        // P2 runs J1 - V1 - V2 - J2: the piece between the two valves is a pound of its own.
        Assert.Equal(new[] { "P1,P2_PART2", "P2,P3,P4", "P2_PART3" }, result.PoundInfos.Select(p => string.Join(",", p.PipeIDs.OrderBy(id => id))).OrderBy(p => p));
    }

    [Fact]
    public void CalculatingGeometryGivesEachTwinPipeItsDrawnLengthScaled()
    {
        var project = Drawn(Pipes);

        Drive(ModelModule.LuanchCalculateGeometry, Click("frmCalculateGeometry", "btnCalculate", f => SetText(f, "txtLengthFactor", "2")),
            On("frmCalculateGeometry", f => f.Close(), _ => project.Text.Contains("Pipe length has been populated.")));

        // Each pipe is drawn 100 long; the twin held 1000, 500 and 500, and P4 is not drawn.
        Assert.Equal(new[] { 200f, 200f, 200f, 500f }, project.Model.Pipes.Select(p => p.Length));
    }

    [Fact]
    public void TheElevationManagerSetsTheNodesFromTheCellsOfTheMapsElevationRaster()
    {
        var project = Drawn();
        // Cells of 100 from (-150, -50): the nodes, 100 apart from x -100, stand in the lower row.
        string grid = Path.Combine(project.Folder, "Ground.asc");
        File.WriteAllText(grid, "ncols 5\nnrows 2\nxllcorner -150\nyllcorner -50\ncellsize 100\nNODATA_value -9999\n90 91 92 93 94\n55.5 20.123 30.5 40 60\n");
        LayerFactory.Instance.CreateLayer(new Uri(grid), MapView.Active.Map);

        // As the Data Explorer's elevation management publishes it.
        Drive(() => PublishedCommandTests.Publish(new CyneTra.Core.Water.ModelCmdInfo { ModelCmdType = CyneTra.Core.Water.ModelCmdType.LuanchElevationManagement }), Click("frmElevationManager", edit: f => Field<System.Windows.Forms.CheckBox>(f, "chkOverwrite").Checked = true));

        Assert.True(project.WaitFor("Elevations of 5 nodes were assigned."), project.Text);
        Assert.Equal(new[] { 20.12f, 30.5f, 40f }, project.Model.Junctions.Select(j => j.Elevation));
        Assert.Equal("Ground.asc", AssetService.GetInstance().AssetRegInfo.ElevationLayer);
    }

    [Fact]
    public void TheElevationManagerLeavesANodeOnTheRastersRightEdgeAsItWas()
    {
        var project = Drawn();
        // Cells of 100 from (-100, -50) end at x 300, where R2 stands.
        string grid = Path.Combine(project.Folder, "Ground.asc");
        File.WriteAllText(grid, "ncols 4\nnrows 1\nxllcorner -100\nyllcorner -50\ncellsize 100\nNODATA_value -9999\n50 20 30 40\n");
        LayerFactory.Instance.CreateLayer(new Uri(grid), MapView.Active.Map);

        Drive(() => PublishedCommandTests.Publish(new CyneTra.Core.Water.ModelCmdInfo { ModelCmdType = CyneTra.Core.Water.ModelCmdType.LuanchElevationManagement }), Click("frmElevationManager", edit: f => Field<System.Windows.Forms.CheckBox>(f, "chkOverwrite").Checked = true));

        Assert.True(project.WaitFor("Elevations of 4 nodes were assigned."), project.Text);
        Assert.Equal(new[] { 20f, 30f, 40f }, project.Model.Junctions.Select(j => j.Elevation));
    }

    /// <summary>
    /// The project with the pipes drawn, valves V1 and V2 in the isolation valve layer on either side
    /// of P2 and a customer 5 from P2 in the customer layer, searched within 30.
    /// </summary>
    internal static WaterProject Valved()
    {
        var project = Drawn(Pipes.Append(("Valve", "V1", At(-20))).Append(("Valve", "V2", At(120)))
            .Append(("Customer", "C1", MapPointBuilderEx.CreateMapPoint(50, 5, SpatialReferences.WebMercator))).ToArray());
        var regInfo = AssetService.GetInstance().AssetRegInfo;
        (regInfo.IsolationValveLayer, regInfo.IsolationCustomerLayer, regInfo.IsolationCustomerSearchDistance) = ("Valve", "Customer", 30);
        return project;
    }

    /// <summary>The project with a layer of each name drawn in an active map (ASSETID the features' IDs), Pipe its pipe layer.</summary>
    internal static WaterProject Drawn(params (string Layer, string Id, Geometry Shape)[] drawn)
    {
        var project = WaterProject.Opened(network: Line);
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).Wait();
        var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "net.gdb"))));
        var schema = new SchemaBuilder(gdb);
        var layers = drawn.GroupBy(f => f.Layer).ToArray();
        foreach (var layer in layers)
            schema.Create(new FeatureClassDescription(layer.Key, new[] { FieldDescription.CreateStringField("ASSETID", 20) },
                new ShapeDescription(layer.First().Shape is MapPoint ? GeometryType.Point : GeometryType.Polyline, SpatialReferences.WebMercator)));
        Assert.True(schema.Build());
        var map = MapFactory.Instance.CreateMap("Network");
        foreach (var layer in layers)
        {
            using var features = gdb.OpenDataset<FeatureClass>(layer.Key);
            foreach (var f in layer)
            {
                using var buffer = features.CreateRowBuffer();
                buffer["ASSETID"] = f.Id;
                buffer["SHAPE"] = f.Shape;
                features.CreateRow(buffer).Dispose();
            }
            LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>(layer.Key), map, 0, layer.Key);
        }
        var pipes = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)WaterAssetType.Pipe);
        (pipes.LayerName, pipes.IDField) = ("Pipe", "ASSETID");
        ArcGIS.Desktop.Framework.FrameworkApplication.Panes.CreateMapPaneAsync(map).Wait();
        return project;
    }
}
