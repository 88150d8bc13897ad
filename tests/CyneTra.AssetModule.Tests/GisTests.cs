/*
 * Checks map and twin operations of GISTools, AssetModule and two query forms against a
 * NetworkToolsProject, whose mains P1 (along y=0) and P2 (along y=50) and pumps PU1 and PU2 the
 * tests refer to. The picking tests pass a point together with a search distance or a where clause
 * and expect the one matching asset back. The import and conversion tests put a twin model on the
 * shared ModelService and run one GISTools call. They reset the model in a finally block, so a
 * failed assertion does not leave it set for the next test. The query tests drive frmCreateQuery
 * and frmImportQuery directly, without showing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using Newtonsoft.Json;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>
/// Tests in one xUnit collection run one after another, which matters here because they share the
/// active map view and the ModelService singleton.
/// </summary>
[Collection("AssetModule")]
public class GisTests
{
    [Fact]
    public async Task ZoomToAssetSetFramesOnlyTheListedPipes()
    {
        using var project = new NetworkToolsProject();
        // Read from the registry rather than written as a constant.
        int nPipeType = project.Service.AssetRegInfo.GetPipeAssetType();

        // Only P2 is listed, so the extent should be built from P2 alone.
        Assert.True(await GISTools.ZoomToAssetSet(nPipeType, new HashSet<string> { "P2" }));

        // P2 runs along y=50 from x=0 to x=100; P1 (y=0) is left out of the frame.
        Assert.Equal(50, MapView.Active.Extent.Center.X, 6);
        // Had P1 been framed too, the extent would span y 0 to 50 and its centre Y would be 25
        // rather than 50.
        Assert.Equal(50, MapView.Active.Extent.Center.Y, 6);
    }

    [Fact]
    public async Task PickingWithASearchDistanceReturnsTheNearestAsset()
    {
        using var project = new NetworkToolsProject();
        // The pick lies 40 above P1 and 10 below P2, on neither line.
        var pick = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(50, 40, ArcGIS.Core.Geometry.SpatialReferences.WebMercator);

        // Neither main touches the pick: P2 (y=50) lies 10 from it, P1 (y=0) 40.
        var info = await new AssetModule().GetAssetInfoAsync(project.Service.AssetRegInfo.GetPipeAssetType(), "wPressurizedMain", "FacilityID", pick,
            false, false, false, true, SpatialRelationship.Intersects, 60);

        // A search distance of 60 reaches both mains, so P2 must win for being nearer; info?.
        // turns a missed pick into a failed equality rather than an exception.
        Assert.Equal("P2", info?.AssetID);
    }

    [Fact]
    public async Task PickingWithAWhereClauseReturnsOnlyAnAssetThatMeetsIt()
    {
        using var project = new NetworkToolsProject();
        // A pick on the line that both pumps share, as the comment below describes.
        var pick = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(50, 0, ArcGIS.Core.Geometry.SpatialReferences.WebMercator);

        // PU1 and PU2 lie on the same line through the pick; the clause keeps PU2 alone.
        var info = await new AssetModule().GetAssetInfoAsync((int)WaterAssetType.Pump, "wPump", "FacilityID", pick,
            false, false, false, true, SpatialRelationship.Intersects, 0, "FacilityID = 'PU2'");

        // PU1 touches the pick as well, so a result of PU1 would mean the clause was ignored.
        Assert.Equal("PU2", info?.AssetID);
    }

    [Fact]
    public async Task TheClosestAssetLookupWithAWhereClauseReturnsOnlyAnAssetThatMeetsIt()
    {
        using var project = new NetworkToolsProject();
        var pick = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(50, 0, ArcGIS.Core.Geometry.SpatialReferences.WebMercator);

        // PU1 and PU2 both cross the pick; without a search distance the spatial relation is used.
        var info = await AssetModule.GetClosestAssetInfoAsync((int)WaterAssetType.Pump, "wPump", "FacilityID", pick,
            false, false, false, true, SpatialRelationship.Intersects, 0, "FacilityID = 'PU2'");

        // This is the static closest-asset lookup, called with the same arguments as the instance
        // pick above.
        Assert.Equal("PU2", info?.AssetID);
    }

    [Fact]
    public void AStreetLineBesideABentPipeKeepsEachLegParallelAndClearOfThePipe()
    {
        // Points without a spatial reference, unlike the map picks above.
        static ArcGIS.Core.Geometry.MapPoint Pt(double x, double y) => ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(x, y);
        // As the dual drainage generator offsets a pipe that turns left at (10, 0).
        var street = new LineLengthReference(ArcGIS.Core.Geometry.PolylineBuilderEx.CreatePolyline(new[] { Pt(0, 0), Pt(10, 0), Pt(10, 10) })).GetParallelLine(2);

        // The offset is 2 to the left: the first leg along +x moves to y=2 and the second leg
        // along +y moves to x=8. The two offset legs meet at (8, 2), with no overlap and no gap.
        Assert.Equal(new[] { (0d, 2d), (8d, 2d), (8d, 10d) }, street.Points.Select(p => (Math.Round(p.X, 6), Math.Round(p.Y, 6))));
    }

    [Fact]
    public async Task UpdatingSewerCurvesFromATableLeavesTheirUnmappedTypesAsTheyWere()
    {
        using var project = new NetworkToolsProject();
        // Switches this project to sewer so that the curve import goes to the SWMM model.
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "curves.gdb"))));
        var builder = new SchemaBuilder(gdb);
        // The table holds only an ID and a description; it has no column for curve type or pump
        // type.
        builder.Create(new TableDescription("Curves", new[] { FieldDescription.CreateStringField("ID", 20), FieldDescription.CreateStringField("Descr", 20) }));
        Assert.True(builder.Build());
        var table = gdb.OpenDataset<Table>("Curves");
        using (var buffer = table.CreateRowBuffer()) { buffer["ID"] = "C1"; buffer["Descr"] = "Outlet"; table.CreateRow(buffer).Dispose(); }
        // Added to the map under the name Curves, which the import settings below refer to.
        StandaloneTableFactory.Instance.CreateStandaloneTable(table, MapView.Active.Map, 0, "Curves");
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // Type and PumpType are set beforehand, so that any overwrite by the import would show.
        var curve = new CyneTra.Editor.SWMM.Curve { AssetId = "C1", Type = CyneTra.Editor.SWMM.CurveType.RATING, PumpType = CyneTra.Editor.SWMM.PumpCurveType.TYPE3 };
        ModelService.GetInstance().SWMMModelInfo = new CyneTra.Core.SWMM.SWMMModelInfo { Curves = new() { curve } };
        try
        {
            // Only Description is mapped; C1 already exists in the twin, and UpdateExisting lets
            // it be updated.
            Assert.True(await GISTools.ImportAdditionalGISDataAsync(new ImportSettings { AssetType = (int)SewerAssetType.Curve, DatasourceType = 1, Table = "Curves",
                IDField = "ID", UpdateExisting = true, TwinMappings = new() { ["Description"] = "Descr" } }));
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // Description comes from the table's Descr column, while both type values are still the
        // ones set before the import.
        Assert.Equal(("Outlet", CyneTra.Editor.SWMM.CurveType.RATING, CyneTra.Editor.SWMM.PumpCurveType.TYPE3), (curve.Description, curve.Type, curve.PumpType));
    }

    [Fact]
    public async Task ConvertingASewerJunctionToAPumpKeepsTheBendsOfTheDownstreamConduit()
    {
        using var project = new NetworkToolsProject();
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        // With this flag on, the assertions below expect a new downstream junction named J2_DN.
        project.Service.AssetRegInfo.InsertLinkJnt = true;
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new CyneTra.Core.SWMM.SWMMModelInfo();
        model.Junctions.Add(new CyneTra.Core.SWMM.Junction { AssetId = "J1", X = 0, Y = 0 });
        model.Junctions.Add(new CyneTra.Core.SWMM.Junction { AssetId = "J2", X = 100, Y = 0 });
        model.Junctions.Add(new CyneTra.Core.SWMM.Junction { AssetId = "J3", X = 200, Y = 100 });
        // A straight conduit into J2 with no bends.
        model.Conduits.Add(new CyneTra.Core.SWMM.Conduit { AssetId = "C1", FromNodeId = "J1", ToNodeId = "J2" });
        // C2 bends at (150, 0) on its way from J2 to J3.
        var downstream = new CyneTra.Core.SWMM.Conduit { AssetId = "C2", FromNodeId = "J2", ToNodeId = "J3", Points = new() { new Vertix(150, 0) } };
        model.Conduits.Add(downstream);
        ModelService.GetInstance().SWMMModelInfo = model;
        try
        {
            // The call's result is not checked; this test looks only at C2's points and start
            // node.
            await GISTools.ConvertSWMMJunctionToPumpValve((int)SewerAssetType.Pump, "J2", false);
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // C2 now starts 5 along its first segment, at the new junction, and keeps its bend.
        Assert.Equal(new[] { (105d, 0d), (150d, 0d), (200d, 100d) }, downstream.Points.Select(p => (p.X, p.Y)));
        // C2 now leaves from the inserted junction instead of from J2.
        Assert.Equal("J2_DN", downstream.FromNodeId);
    }

    [Fact]
    public async Task ConvertingASewerJunctionToAPumpWhoseGraphicFailsKeepsThePumpInTheModel()
    {
        using var project = new NetworkToolsProject();
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        // No link junctions this time, so the pump is expected to take J2's place between J1 and
        // J3.
        project.Service.AssetRegInfo.InsertLinkJnt = false;
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "sewer.gdb"))));
        var builder = new SchemaBuilder(gdb);
        // Only a manhole layer is added, so there is no pump layer to take the new graphic.
        builder.Create(new FeatureClassDescription("ssManhole", new[] { FieldDescription.CreateStringField("FacilityID", 20) },
            new ShapeDescription(ArcGIS.Core.Geometry.GeometryType.Point, ArcGIS.Core.Geometry.SpatialReferences.WebMercator)));
        Assert.True(builder.Build());
        LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>("ssManhole"), MapView.Active.Map, 0, "ssManhole");
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new CyneTra.Core.SWMM.SWMMModelInfo();
        model.Junctions.Add(new CyneTra.Core.SWMM.Junction { AssetId = "J1", X = 0, Y = 0 });
        model.Junctions.Add(new CyneTra.Core.SWMM.Junction { AssetId = "J2", X = 100, Y = 0 });
        // J3 lies on y=0 here, so neither conduit bends.
        model.Junctions.Add(new CyneTra.Core.SWMM.Junction { AssetId = "J3", X = 200, Y = 0 });
        model.Conduits.Add(new CyneTra.Core.SWMM.Conduit { AssetId = "C1", FromNodeId = "J1", ToNodeId = "J2" });
        model.Conduits.Add(new CyneTra.Core.SWMM.Conduit { AssetId = "C2", FromNodeId = "J2", ToNodeId = "J3" });
        ModelService.GetInstance().SWMMModelInfo = model;
        try
        {
            // The map has no pump layer, so the pump graphic cannot be added.
            Assert.False(await GISTools.ConvertSWMMJunctionToPumpValve((int)SewerAssetType.Pump, "J2", true));
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // J2 and its pipes are gone, and the pump now joins J1 to J3.
        Assert.DoesNotContain(model.Junctions, p => p.AssetId == "J2");
        // The pump keeps J2's ID.
        var pump = Assert.Single(model.Pumps, p => p.AssetId == "J2");
        Assert.Equal(("J1", "J3"), (pump.FromNodeId, pump.ToNodeId));
    }

    [Fact]
    public async Task ConvertingAWaterJunctionWhoseNewGraphicFailsKeepsTheAssetInTheModel()
    {
        using var project = new NetworkToolsProject();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new CyneTra.Core.Water.WaterModelInfo();
        // Elevation 12 is the value the tank is checked for below.
        model.Junctions.Add(new CyneTra.Core.Water.Junction { AssetId = "J1", X = 0, Y = 0, Elevation = 12 });
        ModelService.GetInstance().ModelInfo = model;
        try
        {
            // The map has no tank layer, so the tank graphic cannot be added.
            Assert.False(await GISTools.ConvertWaterAssetTypeAsync(true, (int)WaterAssetType.Junction, (int)WaterAssetType.Tank, "J1", true));
        }
        finally { ModelService.GetInstance().ModelInfo = null; }

        // The junction's elevation is carried to the new tank even though the call returned false.
        Assert.Equal(12, Assert.Single(model.Tanks, p => p.AssetId == "J1").Elevation);
    }

    [Fact]
    public async Task UpdatingWaterValvesFromATableSetsTheirInitialStatus()
    {
        using var project = new NetworkToolsProject();
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "valves.gdb"))));
        var builder = new SchemaBuilder(gdb);
        builder.Create(new FeatureClassDescription("wControlValve", new[] { FieldDescription.CreateStringField("FacilityID", 20) },
            new ShapeDescription(ArcGIS.Core.Geometry.GeometryType.Point, ArcGIS.Core.Geometry.SpatialReferences.WebMercator)));
        // Status is an integer column that holds the enum value.
        builder.Create(new TableDescription("Valves", new[] { FieldDescription.CreateStringField("ID", 20), FieldDescription.CreateIntegerField("Status") }));
        Assert.True(builder.Build());
        LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>("wControlValve"), MapView.Active.Map, 0, "wControlValve");
        var table = gdb.OpenDataset<Table>("Valves");
        // Closed is written as its integer value.
        using (var buffer = table.CreateRowBuffer()) { buffer["ID"] = "V1"; buffer["Status"] = (int)ValveStatus.Closed; table.CreateRow(buffer).Dispose(); }
        StandaloneTableFactory.Instance.CreateStandaloneTable(table, MapView.Active.Map, 0, "Valves");
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var valve = new CyneTra.Core.Water.Valve { AssetId = "V1" };
        ModelService.GetInstance().ModelInfo = new CyneTra.Core.Water.WaterModelInfo { Valves = new() { valve } };
        try
        {
            // The twin's InitialStatus is mapped from the Status column; V1 already exists, so it
            // is updated.
            Assert.True(await GISTools.ImportGISDataAsync(new ImportSettings { AssetType = (int)WaterAssetType.Valve, DatasourceType = 1, Table = "Valves",
                IDField = "ID", UpdateExisting = true, TwinMappings = new() { ["InitialStatus"] = "Status" } }));
        }
        finally { ModelService.GetInstance().ModelInfo = null; }

        Assert.Equal(ValveStatus.Closed, valve.InitialStatus);
    }

    [Fact]
    public async Task SavedQueryDialogSavesTheExpressionIntoTheQuery()
    {
        using var project = new NetworkToolsProject();
        // No message loop runs here, so awaits must not resume through the form's thread.
        bool bAutoInstall = WindowsFormsSynchronizationContext.AutoInstall;
        WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            // An external-layer query on Breaks with ID field BreakID, the field that the
            // expression below names.
            var query = new QueryInfo(0) { Name = "Near breaks", DataSourceType = DataSourceType.ExternalLayer, LayerName = "Breaks", IDField = "BreakID" };
            using var form = new frmCreateQuery();
            // The query is passed to Init with true, and Init must report success before any
            // command is sent.
            Assert.True(await form.Init(query, true));

            // Sets the expression through the semantic command interface rather than through the
            // form's controls.
            await form.SetSavedQuerySemanticValueAsync("expression", "BreakID = 'B1'");
            SavedQuerySemanticCommandResult result = await form.InvokeSavedQuerySemanticCommandAsync("save");

            Assert.True(result.Succeeded, result.Message);
            // A successful save also marks the form as confirmed through m_bOK.
            Assert.True(form.m_bOK);
            // The expression BreakID = 'B1' is expected back as a single Equal condition on
            // BreakID.
            var condition = Assert.Single(query.GetConditionExpressions());
            Assert.Equal("BreakID", condition.Field);
            Assert.Equal(CompareFieldOperation.Equal, condition.Operation);
        }
        finally
        {
            // Restores the global setting even when an assertion above has failed.
            WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall;
        }
    }

    [Fact]
    public async Task ImportQueryAddsTheCheckedQueriesToTheProject()
    {
        using var project = new NetworkToolsProject();
        string sFile = Path.Combine(project.Folder, "other.json");
        // A file holding one query named Imported, serialized as a list of QueryInfo.
        File.WriteAllText(sFile, JsonConvert.SerializeObject(new List<QueryInfo> { new QueryInfo(0) { Name = "Imported" } }));
        using var form = new frmImportQuery();
        Assert.True(await form.InitAsync());

        // Loads the file's queries into the form.
        form.LoadFile(sFile);

        // Import returns 1 for the one query, which must then appear among the project's queries.
        Assert.Equal(1, form.Import());
        Assert.Contains(project.Service.GetQueryInfos(), p => p.Name == "Imported");
    }
}
