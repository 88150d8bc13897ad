/*
 * Exercises the map, layer and symbology commands through the bridge test host and checks the
 * effect on the live map, layers and project styles rather than only the reply. The tests rely on
 * the host's map holding the Pipes feature layer from its geodatabase, with two rows of which only
 * P2 has a diameter above 150. LayerRef and MapRef supply refs of the gis_ form. List commands
 * return pages with items, count and hasMore. Batch commands check every ref before changing
 * anything. Web layers and zooming report failed or bridgeFailed.
 */
using System.Text.Json;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using Xunit;

namespace CyneTra.ArcGISNative.Tests;

/// <summary>The map, layer and symbology commands, each run through the bridge on the stand-in host.</summary>
public sealed class BridgeMapCommandTests : IDisposable
{
    private readonly BridgeTestHost _host = new();
    public void Dispose() => _host.Dispose();

    [Fact]
    public void ListMapsPagesTheProjectMaps()
    {
        MapFactory.Instance.CreateMap("Second");
        // The host's map and Second make two maps. Offset 1 with limit 1 returns Second, and
        // hasMore is false because offset plus items reaches the count of 2.
        var page = _host.Succeed("list_maps", new { offset = 1, limit = 1 });
        Assert.Equal(2, page.GetProperty("count").GetInt32());
        Assert.Equal("Second", page.GetProperty("items")[0].GetProperty("name").GetString());
        Assert.False(page.GetProperty("hasMore").GetBoolean());
    }

    [Fact]
    public void ListLayersDescribesTheActiveMapMembers()
    {
        StandaloneTableFactory.Instance.CreateStandaloneTable(new Uri(Path.Combine(_host.GdbPath, "Readings")), _host.Map);
        var items = _host.Succeed("list_layers", new { }).GetProperty("items").EnumerateArray().ToList();
        // The standalone table Readings is listed after the Pipes layer.
        Assert.Equal(new[] { "Pipes", "Readings" }, items.Select(item => item.GetProperty("name").GetString()));
        Assert.Equal("StandaloneTable", items[1].GetProperty("type").GetString());
        Assert.Equal("Connected", items[0].GetProperty("connectionStatus").GetString());
    }

    [Fact]
    public void GetLayerInfoReadsTheDefinitionAndFields()
    {
        var info = _host.Succeed("get_layer_info", new { layerRef = _host.LayerRef("Pipes") });
        Assert.Equal("CIMFeatureLayer", info.GetProperty("definition").GetProperty("type").GetString());
        Assert.Contains(info.GetProperty("fields").EnumerateArray(), field => field.GetProperty("name").GetString() == "DIAMETER" && field.GetProperty("type").GetString() == "Double");
    }

    [Fact]
    public void FindBrokenDataSourcesListsOnlyBrokenMembers()
    {
        // Adds a second layer and points it at a dataset absent from the geodatabase. That layer
        // becomes broken while Pipes stays connected.
        LayerFactory.Instance.CreateFeatureLayer(_host.Pipes.GetFeatureClass()!, _host.Map, 0, "Lost");
        _host.Map.FindLayers("Lost")[0].SetDataConnection(new CIMStandardDataConnection { WorkspaceConnectionString = "DATABASE=" + _host.GdbPath, Dataset = "Gone" });
        var items = _host.Succeed("find_broken_data_sources", new { }).GetProperty("items").EnumerateArray().ToList();
        Assert.Equal("Lost", Assert.Single(items).GetProperty("name").GetString());
    }

    [Fact]
    public void RenameLayerSetsTheName()
    {
        _host.Succeed("rename_layer", new { layerRef = _host.LayerRef("Pipes"), name = "Mains" });
        Assert.Equal("Mains", _host.Pipes.Name);
    }

    [Fact]
    public void AddLayerCreatesAFeatureLayerFromAGeodatabasePath()
    {
        var result = _host.Succeed("add_layer", new { mapRef = _host.MapRef(), source = Path.Combine(_host.GdbPath, "Pipes"), name = "Pipes copy" });
        Assert.StartsWith("gis_", result.GetProperty("layerRef").GetString());
        // The new layer is inserted at the top of the map, index 0.
        var layer = Assert.IsType<FeatureLayer>(_host.Map.Layers[0]);
        Assert.Equal("Pipes copy", layer.Name);
        // The copy reads the same two rows as Pipes.
        Assert.Equal(2, layer.GetTable()!.GetCount());
    }

    [Fact]
    public void AddWebLayerFailsWithoutAGisServer()
    {
        var result = _host.Invoke("add_web_layer", new { mapRef = _host.MapRef(), source = "https://example.invalid/arcgis/rest/services/Water/MapServer" });
        Assert.Equal("failed", result.Outcome);
        Assert.Contains("not available", JsonSerializer.Serialize(result.Result));
        // The failed add leaves Pipes as the map's only layer.
        Assert.Single(_host.Map.Layers);
    }

    [Fact]
    public void RemoveLayerTakesTheLayerOutOfItsMap()
    {
        _host.Succeed("remove_layer", new { layerRef = _host.LayerRef("Pipes") });
        Assert.Empty(_host.Map.Layers);
    }

    [Fact]
    public void DuplicateLayerCopiesNextToTheOriginal()
    {
        _host.Pipes.SetDefinitionQuery("DIAMETER > 150");
        _host.Succeed("duplicate_layer", new { layerRef = _host.LayerRef("Pipes"), name = "Pipes 2" });
        var copy = (FeatureLayer)_host.Map.FindLayers("Pipes 2").Single();
        Assert.Equal("DIAMETER > 150", copy.DefinitionQuery);
        // The copy keeps the definition query and sits at index 0, above Pipes.
        Assert.Equal(0, _host.Map.Layers.IndexOf(copy));
    }

    [Fact]
    public void SetLayerVisibilityChecksEveryReferenceFirst()
    {
        // One unknown ref fails the whole batch before any layer changes, so Pipes stays visible.
        var failed = _host.Invoke("set_layer_visibility", new { layerRefs = new[] { _host.LayerRef("Pipes"), "gis_unknown" }, visible = false });
        Assert.Equal("unknownReference", failed.BridgeError!.Code);
        Assert.True(_host.Pipes.IsVisible);
        _host.Succeed("set_layer_visibility", new { layerRefs = new[] { _host.LayerRef("Pipes") }, visible = false });
        Assert.False(_host.Pipes.IsVisible);
    }

    [Fact]
    public void SetLayerTransparencySetsThePercent()
    {
        _host.Succeed("set_layer_transparency", new { layerRef = _host.LayerRef("Pipes"), percent = 40 });
        Assert.Equal(40, _host.Pipes.Transparency);
    }

    [Fact]
    public void SetLayerScaleRangeLeavesAnOmittedScale()
    {
        _host.Pipes.SetMaxScale(500);
        // Only minScale is sent, so the max scale of 500 set earlier must stay.
        _host.Succeed("set_layer_scale_range", new { layerRef = _host.LayerRef("Pipes"), minScale = 50000 });
        Assert.Equal(50000, _host.Pipes.MinScale);
        Assert.Equal(500, _host.Pipes.MaxScale);
    }

    [Fact]
    public void SetDefinitionQueryFiltersTheLayerRows()
    {
        _host.Succeed("set_definition_query", new { layerRef = _host.LayerRef("Pipes"), query = "DIAMETER > 150" });
        using var cursor = _host.Pipes.Search();
        Assert.True(cursor.MoveNext());
        // Only P2 passes the query, so the cursor yields exactly one row.
        Assert.Equal("P2", cursor.Current["PIPE_ID"]);
        Assert.False(cursor.MoveNext());
    }

    [Fact]
    public void MoveLayerPutsTheLayerIntoAGroup()
    {
        var group = LayerFactory.Instance.CreateGroupLayer(_host.Map, 0, "Water");
        var groupRef = _host.LayerRef("Water");
        // After moving Pipes into the group, the group is the only layer at the map's top level.
        _host.Succeed("move_layer", new { layerRef = _host.LayerRef("Pipes"), parentRef = groupRef, index = 0 });
        Assert.Same(group, _host.Pipes.Parent);
        Assert.Equal(new[] { "Water" }, _host.Map.Layers.Select(layer => layer.Name));
    }

    [Fact]
    public void CreateGroupLayerMovesTheMembersInOrder()
    {
        // Valves goes in at index 0, above Pipes, yet the group is expected to hold the members in
        // memberRefs order: Pipes, then Valves.
        LayerFactory.Instance.CreateFeatureLayer(_host.Pipes.GetFeatureClass()!, _host.Map, 0, "Valves");
        _host.Succeed("create_group_layer", new { mapRef = _host.MapRef(), name = "Network", memberRefs = new[] { _host.LayerRef("Pipes"), _host.LayerRef("Valves") } });
        var group = (GroupLayer)_host.Map.Layers.Single();
        Assert.Equal(new[] { "Pipes", "Valves" }, group.Layers.Select(layer => layer.Name));
    }

    [Fact]
    public void SetBasemapReplacesTheBasemapLayerAndRejectsUnknownNames()
    {
        _host.Succeed("set_basemap", new { mapRef = _host.MapRef(), basemap = "streets" });
        _host.Succeed("set_basemap", new { mapRef = _host.MapRef(), basemap = "topographic" });
        // The second basemap replaces the first instead of being added beside it, and it sits
        // below Pipes.
        Assert.Equal(new[] { "Pipes", "Topographic" }, _host.Map.Layers.Select(layer => layer.Name));
        Assert.Equal("invalidArguments", _host.Invoke("set_basemap", new { mapRef = _host.MapRef(), basemap = "moon" }).BridgeError!.Code);
    }

    [Fact]
    public void UpdateLayerDataSourcePointsTheLayerAtAnotherDataset()
    {
        var connection = new { type = "CIMStandardDataConnection", workspaceConnectionString = "DATABASE=" + _host.GdbPath, workspaceFactory = "FileGDB", dataset = "Missing" };
        _host.Succeed("update_layer_data_source", new { layerRef = _host.LayerRef("Pipes"), connection });
        // A dataset that does not exist is accepted, and the layer becomes broken.
        Assert.Equal(ConnectionStatus.Broken, _host.Pipes.ConnectionStatus);
        // An unknown CIM type name is refused.
        Assert.Equal("invalidArguments", _host.Invoke("update_layer_data_source", new { layerRef = _host.LayerRef("Pipes"), connection = new { type = "CIMNoSuchThing" } }).BridgeError!.Code);
    }

    [Fact]
    public void GetLayerSymbologyReadsTheRenderer()
    {
        var symbology = _host.Succeed("get_layer_symbology", new { layerRef = _host.LayerRef("Pipes") });
        Assert.Equal("CIMSimpleRenderer", symbology.GetProperty("renderer").GetProperty("type").GetString());
        Assert.Equal("CIMLineSymbol", symbology.GetProperty("renderer").GetProperty("symbol").GetProperty("symbol").GetProperty("type").GetString());
    }

    [Fact]
    public void SetLayerRendererStoresTheSuppliedRenderer()
    {
        // The renderer arrives as JSON carrying a CIM type name and is stored as a typed
        // CIMUniqueValueRenderer.
        var renderer = new { type = "CIMUniqueValueRenderer", fields = new[] { "DIAMETER" } };
        _host.Succeed("set_layer_renderer", new { layerRef = _host.LayerRef("Pipes"), renderer });
        Assert.Equal(new[] { "DIAMETER" }, Assert.IsType<CIMUniqueValueRenderer>(_host.Pipes.GetRenderer()).Fields);
    }

    [Fact]
    public void SetLayerLabelingReplacesClassesAndEnables()
    {
        var classes = new[] { new { type = "CIMLabelClass", name = "Ids", expression = "$feature.PIPE_ID" } };
        _host.Succeed("set_layer_labeling", new { layerRef = _host.LayerRef("Pipes"), enabled = true, classes });
        Assert.True(_host.Pipes.IsLabelVisible);
        Assert.Equal("Ids", ((CIMFeatureLayer)_host.Pipes.GetDefinition()).LabelClasses.Single().Name);
    }

    [Fact]
    public void ListColorRampsSearchesTheProjectStyles()
    {
        var style = Project.Current.AddStyle("Colors");
        style.AddItem(new ColorRampStyleItem("Blues", new CIMLinearContinuousColorRamp()));
        style.AddItem(new ColorRampStyleItem("Reds", new CIMLinearContinuousColorRamp()));
        // The query "red" matches Reds regardless of case and does not match Blues.
        var items = _host.Succeed("list_color_ramps", new { query = "red" }).GetProperty("items").EnumerateArray().ToList();
        Assert.Equal("Reds", Assert.Single(items).GetProperty("name").GetString());
        Assert.Equal("CIMLinearContinuousColorRamp", items[0].GetProperty("colorRamp").GetProperty("type").GetString());
    }

    [Fact]
    public void ZoomToLayerNeedsTheHostDispatcher()
    {
        var result = _host.Invoke("zoom_to_layer", new { layerRef = _host.LayerRef("Pipes") });
        // The bridge itself fails in the invocation phase, reported as bridgeFailed rather than a
        // native failed outcome.
        Assert.Equal("bridgeFailed", result.Outcome);
        Assert.Equal("invocation", result.BridgeError!.Phase);
    }

    [Fact]
    public void CheckExtensionReportsTheLicenceStateAndRejectsUnknownNames()
    {
        // The lower-case name matches and is reported as SpatialAnalyst, with availability 0 and
        // nothing checked out.
        var state = _host.Succeed("check_extension", new { extension = "spatialanalyst" });
        Assert.Equal("SpatialAnalyst", state.GetProperty("name").GetString());
        Assert.Equal(0, state.GetProperty("availability").GetInt32());
        Assert.False(state.GetProperty("checkedOut").GetBoolean());
        // Unknown extension names are refused.
        Assert.Equal("invalidArguments", _host.Invoke("check_extension", new { extension = "Teleport" }).BridgeError!.Code);
    }
}
