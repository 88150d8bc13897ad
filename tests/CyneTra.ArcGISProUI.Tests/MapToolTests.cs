using System;
using System.IO;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Info;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.ArcGISProUI.Tests;

/// <summary>
/// The map tools of the ribbon on a map of the add-in's project: fittings J1 (0,0) and J2 (100,0)
/// in "wFitting", mains P1 along y=0 and P2 along y=50 in "wPressurizedMain" (the registry's
/// default water layers). A dragged rectangle around y=0 holds J1, J2 and P1, not P2. Meter M1 (0,30)
/// is in "Meters"; the group "Twin Display" holds the pipes' output layer "wPressurizedMain Output".
/// </summary>
[Collection("AddIn")]
public class MapToolTests
{
    private static Map _map;
    private static readonly Polygon AroundY0 = PolygonBuilderEx.CreatePolygon(EnvelopeBuilderEx.CreateEnvelope(-10, -10, 110, 10, SpatialReferences.WebMercator));

    public MapToolTests()
    {
        string folder = AddInStart.OpenProject();
        if (_map != null) { _map.ClearSelection(); return; }
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(folder, "water.gdb"))));
        var builder = new SchemaBuilder(gdb);
        builder.Create(new FeatureClassDescription("wFitting", new[] { FieldDescription.CreateStringField("FacilityID", 20) }, new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
        builder.Create(new FeatureClassDescription("wPressurizedMain", new[] { FieldDescription.CreateStringField("FacilityID", 20) }, new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        builder.Create(new FeatureClassDescription("Meters", new[] { FieldDescription.CreateStringField("FacilityID", 20), FieldDescription.CreateStringField("JunctionID", 20) }, new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
        Assert.True(builder.Build());
        Add(gdb, "wFitting", Point(0, 0), "J1");
        Add(gdb, "wFitting", Point(100, 0), "J2");
        Add(gdb, "wPressurizedMain", PolylineBuilderEx.CreatePolyline(new[] { Point(0, 0), Point(100, 0) }, SpatialReferences.WebMercator), "P1");
        Add(gdb, "wPressurizedMain", PolylineBuilderEx.CreatePolyline(new[] { Point(0, 50), Point(100, 50) }, SpatialReferences.WebMercator), "P2");
        Add(gdb, "Meters", Point(0, 30), "M1");
        var map = MapFactory.Instance.CreateMap("Tools");
        foreach (string layer in new[] { "wFitting", "wPressurizedMain", "Meters" })
            LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>(layer), map, 0, layer);
        var twin = LayerFactory.Instance.CreateGroupLayer(map, 0, "Twin Display");
        LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>("wPressurizedMain"), twin, 0, "wPressurizedMain Output");
        AddInStart.Closing(() => FrameworkApplication.Panes.CreateMapPaneAsync(map).GetAwaiter().GetResult());
        _map = map;
    }

    private static MapPoint Point(double x, double y) => MapPointBuilderEx.CreateMapPoint(x, y, SpatialReferences.WebMercator);

    private static void Add(Geodatabase gdb, string featureClass, Geometry shape, string id)
    {
        using var fc = gdb.OpenDataset<FeatureClass>(featureClass);
        using var buffer = fc.CreateRowBuffer();
        buffer["FacilityID"] = id;
        buffer["SHAPE"] = shape;
        fc.CreateRow(buffer).Dispose();
    }

    /// <summary>The FacilityIDs selected in a layer, sorted.</summary>
    private static string Selected(string layer) => Values(layer, "FacilityID", true);

    /// <summary>The values of a field in a layer's selected (or all) features, sorted.</summary>
    private static string Values(string layer, string field, bool selected)
    {
        var featureLayer = _map.FindLayers(layer).OfType<FeatureLayer>().Single();
        using var cursor = selected ? featureLayer.GetSelection().Search() : featureLayer.GetFeatureClass().Search();
        var ids = new System.Collections.Generic.List<string>();
        while (cursor.MoveNext()) ids.Add(cursor.Current[field]?.ToString());
        return string.Join(",", ids.OrderBy(id => id));
    }

    /// <summary>Drags the tool's rectangle on the map, then waits for what it selects.</summary>
    private static void Drag(string tool, Polygon sketch, Func<bool> done)
    {
        var mapTool = AddInStart.PlugIn<MapTool>(tool);
        Assert.Equal(AddInStart.Prefix + tool, FrameworkApplication.CurrentTool);
        mapTool.SetCurrentSketchAsync(sketch).Wait();
        AddInStart.Closing(() => mapTool.FinishSketchAsync());
        Assert.True(AddInStart.Until(done));
    }

    /// <summary>Picks the tool and clicks the map once at the point, then waits for what it does.</summary>
    private static void ClickAt(string tool, MapPoint at, Func<bool> done)
    {
        Assert.NotNull(AddInStart.Click(tool));
        _ = AddInStart.PlugIn<MapTool>(tool).RaiseClickAsync(MapView.Active.MapToClient(at));
        Assert.True(AddInStart.Until(done));
    }

    /// <summary>The registration lists the layers of the active map, so it opens once a map is.</summary>
    [Fact]
    public void TheAssetRegistrationOpensOnTheMap()
    {
        Assert.Contains(AddInStart.Click("ButtonsAssetRegister"), opened => opened.StartsWith("frmAssetRegistration"));
    }

    [Fact]
    public void TheAddAndRemoveSelectionToolsSelectAndUnselectTheAssetsInsideTheRectangle()
    {
        Assert.NotNull(AddInStart.Click("ToolsAssetAddSelection"));
        Drag("ToolsAssetAddSelection", AroundY0, () => Selected("wPressurizedMain") == "P1");
        Assert.Equal("J1,J2", Selected("wFitting"));

        Assert.NotNull(AddInStart.Click("ToolsAssetRemoveSelection"));
        Drag("ToolsAssetRemoveSelection", AroundY0, () => Selected("wPressurizedMain") == "" && Selected("wFitting") == "");
    }

    [Fact]
    public void TheLayerSelectionToolSelectsInTheLayerItWasStartedFor()
    {
        AssetModule.AssetModule.SetLayerSelection("wPressurizedMain");

        Drag("ToolsAssetAddLayerSelection", AroundY0, () => Selected("wPressurizedMain") == "P1");
        Assert.Equal("", Selected("wFitting"));
    }

    [Fact]
    public void TheSelectToolPicksOneAssetInsideTheRectangle()
    {
        Assert.NotNull(AddInStart.Click("ToolsAssetSelect"));
        var aroundJ1 = PolygonBuilderEx.CreatePolygon(EnvelopeBuilderEx.CreateEnvelope(-5, -5, 5, 5, SpatialReferences.WebMercator));

        Drag("ToolsAssetSelect", aroundJ1, () => Selected("wFitting") == "J1");
    }

    /// <summary>
    /// Asks for a junction as a form does and, once the live select tool is current, lets the user
    /// work it; the junction handed back. A tool that picks nothing is cancelled after 5 s, so the
    /// test fails instead of waiting forever.
    /// </summary>
    private static string LivePick(Action<MapTool> user)
    {
        using var ui = UiThread.Own();
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        int ticks = 0;
        timer.Tick += (s, e) =>
        {
            if (FrameworkApplication.CurrentTool != AddInStart.Prefix + "ToolsAssetLiveSelect") return;
            if (++ticks == 1) user(AddInStart.PlugIn<MapTool>("ToolsAssetLiveSelect"));
            else if (ticks == 100) AssetModule.AssetModule.CancelLiveSelect();
        };
        timer.Start();
        return AssetModule.AssetModule.GetLiveSelectAsset(null, AssetIDType.Junction);
    }

    [Fact]
    public void TheLiveSelectToolHandsThePickedAssetToItsCaller()
    {
        Assert.Equal("J2", LivePick(tool =>
        {
            tool.SetCurrentSketchAsync(PolygonBuilderEx.CreatePolygon(EnvelopeBuilderEx.CreateEnvelope(95, -5, 105, 5, SpatialReferences.WebMercator))).Wait();
            tool.FinishSketchAsync();
        }));
    }

    [Fact]
    public void AClickWithTheLiveSelectToolHandsTheAssetUnderItToItsCaller()
    {
        Assert.Equal("J2", LivePick(tool => tool.RaiseClickAsync(MapView.Active.MapToClient(Point(100, 1)))));
    }

    /// <summary>Near (100,1) lie J2 and P1; only the layer the tool was started for is selected in.</summary>
    [Fact]
    public void AClickWithTheLayerSelectionToolSelectsUnderItInItsLayerOnly()
    {
        AssetModule.AssetModule.SetLayerSelection("wFitting");

        ClickAt("ToolsAssetAddLayerSelection", Point(100, 1), () => Selected("wFitting") == "J2");
        Assert.Equal("", Selected("wPressurizedMain"));
    }

    [Fact]
    public void AClickWithTheSelectToolSelectsTheAssetUnderIt()
    {
        ClickAt("ToolsAssetSelect", Point(100, 1), () => Selected("wFitting") == "J2");
    }

    [Fact]
    public void AClickWithTheAddAndRemoveSelectionToolsSelectsAndUnselectsTheAssetUnderIt()
    {
        ClickAt("ToolsAssetAddSelection", Point(50, 51), () => Selected("wPressurizedMain") == "P2");
        ClickAt("ToolsAssetRemoveSelection", Point(50, 51), () => Selected("wPressurizedMain") == "");
    }

    /// <summary>
    /// The meter settings name the meter layer and its junction field; J1 is the asset the property
    /// window shows (its grid, which the host's WPF dispatcher fills, is set as it would be).
    /// A click on M1 writes J1 into the meter's junction field.
    /// </summary>
    [Fact]
    public void TheAssignMeterToolLinksTheClickedMeterToTheActiveAsset()
    {
        Assert.True(AssetService.GetInstance().SaveDemandManagementInfo(new DemandManagementInfo { MeterLayer = "Meters", MeterJunctionIDField = "JunctionID" }));
        var grid = (System.Windows.Forms.PropertyGrid)typeof(AssetModule.DocWinProperty).GetField("propertyGridGeneral", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(AssetModule.DocWinProperty.Instance);
        grid.SelectedObject = new CyneTra.Core.Utl.CustomClass { new("LayerName", "Layer Name", "(ID)", "wFitting", typeof(string)), new("FacilityID", "FacilityID", "(ID)", "J1", typeof(string)) };

        ClickAt("ToolsAssetAssignMeter", Point(0, 31), () => Values("Meters", "JunctionID", false) == "J1");
    }

    /// <summary>
    /// A user signed in with a Water licence (the About button refreshes the ribbon's licence states)
    /// presses on J1 with Move Node and releases at (0,-4): the junction, its main P1's from end and
    /// the water twin's junction and pipe follow.
    /// </summary>
    [Fact]
    public void MoveNodeMovesTheJunctionAndItsMainsOnAWaterTwin()
    {
        var app = AppService.GetInstance().AppInfo;
        app.LoginUser = new CyneTra.Core.License.User { LicenseCheckOutDetails = { new() { ProductId = CyneTra.Core.License.ProductType.Water, ExpirationDateTime = DateTime.Now.AddDays(1) } } };
        var model = new CyneTra.Core.Water.WaterModelInfo
        {
            Junctions = new() { new CyneTra.Core.Water.Junction { AssetId = "J1" }, new CyneTra.Core.Water.Junction { AssetId = "J2", X = 100 } },
            Tanks = new(), Reservoirs = new(), Pumps = new(), Valves = new(),
            Pipes = new() { new CyneTra.Core.Water.Pipe { AssetId = "P1", FromNodeId = "J1", ToNodeId = "J2" } }
        };
        ModelService.GetInstance().ModelInfo = model;
        try
        {
            AddInStart.Click("ButtonsAssetAbout");
            Assert.NotNull(AddInStart.Click("ToolsAssetEditMoveNode"));
            var tool = AddInStart.PlugIn<MapTool>("ToolsAssetEditMoveNode");
            void Mouse(string handler, MapPoint at) => typeof(MapTool).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(tool, new object[] { new MapViewMouseButtonEventArgs(MapView.Active, MapView.Active.MapToClient(at), 0) });
            Mouse("OnToolMouseDown", Point(0, 0));
            Assert.True(AddInStart.Until(() => tool.GetType().GetField("m_pSelectNodeInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tool) != null));
            Mouse("OnToolMouseUp", Point(0, -4));

            MapPoint Start(string layer, string id)
            {
                using var rows = _map.FindLayers(layer).OfType<FeatureLayer>().Single().Search(new QueryFilter { WhereClause = "FacilityID = '" + id + "'" });
                rows.MoveNext();
                var shape = ((Feature)rows.Current).GetShape();
                return shape as MapPoint ?? ((Polyline)shape).Points[0];
            }
            Assert.True(AddInStart.Until(() => Math.Abs(model.Junctions[0].Y + 4) < 0.01));
            Assert.Equal(-4, Start("wFitting", "J1").Y, 2);
            Assert.Equal(-4, Start("wPressurizedMain", "P1").Y, 2);
            Assert.Equal(-4, model.Pipes[0].Points[0].Y, 2);
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            app.LoginUser = null;
            AddInStart.Click("ButtonsAssetAbout");
        }
    }

    /// <summary>
    /// With Add Link on a water twin, a click on J2 and then a double-click on J1 that ends the sketch
    /// at once make the pipe J2-J1 (named P3 in its dialog); it is deleted again afterwards.
    /// </summary>
    [Fact]
    public void AddLinkMakesThePipeWhenTheDoubleClickEndsTheSketch()
    {
        var app = AppService.GetInstance().AppInfo;
        app.LoginUser = new CyneTra.Core.License.User { LicenseCheckOutDetails = { new() { ProductId = CyneTra.Core.License.ProductType.Water, ExpirationDateTime = DateTime.Now.AddDays(1) } } };
        var model = new CyneTra.Core.Water.WaterModelInfo
        {
            Junctions = new() { new CyneTra.Core.Water.Junction { AssetId = "J1" }, new CyneTra.Core.Water.Junction { AssetId = "J2", X = 100 } },
            Tanks = new(), Reservoirs = new(), Pumps = new(), Valves = new(), Pipes = new()
        };
        ModelService.GetInstance().ModelInfo = model;
        var pipes = _map.FindLayers("wPressurizedMain").OfType<FeatureLayer>().Single().GetFeatureClass();
        try
        {
            AddInStart.Click("ButtonsAssetAbout");
            Assert.NotNull(AddInStart.Click("ToolsAssetEditAddLink"));
            var tool = AddInStart.PlugIn<MapTool>("ToolsAssetEditAddLink");
            using (var rows = _map.FindLayers("wFitting").OfType<FeatureLayer>().Single().Search(new QueryFilter { WhereClause = "FacilityID = 'J1'" }))
            {
                rows.MoveNext();
                var j1 = (MapPoint)((Feature)rows.Current).GetShape();
                _ = tool.RaiseClickAsync(MapView.Active.MapToClient(Point(100, 0)));
                Assert.True(AddInStart.Until(() => tool.GetType().GetField("m_pFromNodeInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tool) != null));
                tool.SetCurrentSketchAsync(PolylineBuilderEx.CreatePolyline(new[] { Point(100, 0), j1 }, SpatialReferences.WebMercator)).Wait();
                typeof(MapTool).GetMethod("OnToolDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(tool, new object[] { new MapViewMouseButtonEventArgs(MapView.Active, MapView.Active.MapToClient(j1), 0) });
            }
            _ = tool.FinishSketchAsync();
            AddInStart.Closing(() => Assert.True(AddInStart.Until(() => model.Pipes.Count == 1)), form =>
            {
                if (form.Name != "frmCreateAsset") return false;
                form.Controls.Find("txtID", true).Single().Text = "P3";
                form.Controls.Find("btnOK", true).OfType<System.Windows.Forms.Button>().Single().PerformClick();
                return true;
            });
            Assert.Equal(("J2", "J1"), (model.Pipes[0].FromNodeId, model.Pipes[0].ToNodeId));
        }
        finally
        {
            pipes.DeleteRows(new QueryFilter { WhereClause = "FacilityID NOT IN ('P1', 'P2') OR FacilityID IS NULL" });
            ModelService.GetInstance().ModelInfo = null;
            app.LoginUser = null;
            AddInStart.Click("ButtonsAssetAbout");
        }
    }

    [Fact]
    public void ResetMapHidesTheTwinDisplayAndGivesTheAssetLayersTheirDefaultLook()
    {
        var fittings = _map.FindLayers("wFitting").OfType<FeatureLayer>().Single();
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => fittings.SetRenderer(new ArcGIS.Core.CIM.CIMUniqueValueRenderer())).Wait();

        Assert.Empty(AddInStart.Click("ButtonsAssetResetMap"));
        Assert.True(AddInStart.Until(() => !_map.FindLayers("Twin Display").Single().IsVisible));
        Assert.True(AddInStart.Until(() => ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => fittings.GetRenderer()).Result is ArcGIS.Core.CIM.CIMSimpleRenderer));
    }

    /// <summary>The user selects the pipes' Twin Display layer and saves its look as "Plain".</summary>
    [Fact]
    public void SaveSymbologySavesTheSelectedTwinDisplayLayersLook()
    {
        MapView.Active.SelectLayers(_map.FindLayers("wPressurizedMain Output"));
        string saved = Path.Combine(AssetService.GetInstance().GetSavedSymbologyPath(CyneTra.Core.Info.SymbologyType.LinkSymbol), "Plain");

        Assert.Contains(AddInStart.Click("ButtonsSaveSymbology", form =>
        {
            if (form.Name != "frmCreateSymbology") return false;
            form.Controls.Find("cmbName", true).Single().Text = "Plain";
            form.Controls.Find("okButton", true).OfType<System.Windows.Forms.Button>().Single().PerformClick();
            return true;
        }), opened => opened.StartsWith("frmCreateSymbology"));
        Assert.True(AddInStart.Until(() => File.Exists(saved + ".json") && File.Exists(saved + ".lyrx")));
    }
}
