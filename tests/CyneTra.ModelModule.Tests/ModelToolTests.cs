/*
 * Tests that open a small water or sewer project in the ArcGIS Pro host, run a ModelModule entry,
 * and then check the project's messages, the twin model and the rows of the map's layers.
 * ShowLayers builds the map: it writes a file geodatabase in the project folder, creates one
 * feature class per layer name, fills it with straight features on y = 0, and shows the map in a
 * pane. MapLayer then points the asset registry's mapping for an asset type at one of those layers
 * and its ASSETID field. The tests share the AssetService and ModelService singletons and the Data
 * Explorer instance, so each test sets what it relies on before driving a dialog. Geodatabase
 * reads and edits run inside QueuedTask.Run and are waited on.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The network cleanup searches, the map display and redraw, the temperature model, the demand
/// allocation, the connectivity builder and the invert calculation, from their ModelModule
/// entries on the test's small networks shown in a map.
/// </summary>
public class ModelToolTests
{
    /// <summary>
    /// The project opened in the host with a map of point or line layers (ASSETID and the named
    /// number fields, a link's node ID fields as text) in the project's own Model.gdb, filled with
    /// the features given.
    /// </summary>
    internal static Map ShowLayers(WaterProject project, string[] numbers, params (string Layer, string Id, double[] Xs, double[] Values)[] features)
    {
        // The host's worker resumes on itself (a form an earlier test made there leaves it a WinForms context).
        QueuedTask.Run(() => SynchronizationContext.SetSynchronizationContext(null)).Wait();
        // An empty file is enough to open as the host's project, and the wait makes sure it is
        // open before the geodatabase and map are made.
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).Wait();
        // Every feature class and point below uses Web Mercator, so the X values passed in are
        // that system's coordinates.
        var sr = SpatialReferences.WebMercator;
        // Named as the program names it, in the project's folder.
        var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(ProjectService.GetInstance().GetProjectFolder() + "\\Model.gdb")));
        // The builder only collects one feature class creation per layer; nothing exists until
        // Build runs, and the assert stops the test if it fails.
        var schema = new SchemaBuilder(gdb);
        // Every layer gets the same fields: ASSETID as 20-character text, then one field per name
        // in numbers. A name ending in NodeId becomes text so that it can hold node IDs such as
        // "J1"; any other name becomes a double.
        var fields = new[] { FieldDescription.CreateStringField("ASSETID", 20) }.Concat(numbers.Select(n => n.EndsWith("NodeId") ? FieldDescription.CreateStringField(n, 20) : new FieldDescription(n, FieldType.Double))).ToArray();
        // The grouping is materialised because it is walked twice: once for the schema and once
        // for the rows.
        var layers = features.GroupBy(f => f.Layer).ToList();
        foreach (var layer in layers)
            schema.Create(new FeatureClassDescription(layer.Key, fields, new ShapeDescription(layer.First().Xs.Length > 1 ? GeometryType.Polyline : GeometryType.Point, sr)));
        Assert.True(schema.Build());
        var map = MapFactory.Instance.CreateMap("Network");
        foreach (var layer in layers)
        {
            var table = gdb.OpenDataset<FeatureClass>(layer.Key);
            foreach (var (_, id, xs, values) in layer)
            {
                using var buffer = table.CreateRowBuffer();
                buffer["ASSETID"] = id;
                // Each values[i] goes into the field numbers[i], so values must not be longer than
                // numbers. With both empty, as in most tests, no number field is set.
                for (int i = 0; i < values.Length; i++) buffer[numbers[i]] = values[i];
                var points = xs.Select(x => MapPointBuilderEx.CreateMapPoint(x, 0, sr)).ToList();
                // A feature with two or more points is stored as a polyline; a single point is
                // stored as it is.
                buffer["SHAPE"] = points.Count > 1 ? PolylineBuilderEx.CreatePolyline(points, sr) : points[0];
                // The returned row is disposed at once, because only the stored feature is needed.
                table.CreateRow(buffer).Dispose();
            }
            // The layer goes in at index 0 under the feature class name, which is the name that
            // MapLayer later registers.
            LayerFactory.Instance.CreateFeatureLayer(table, map, 0, layer.Key);
        }
        // The pane is awaited so that the map is shown in the host before the tested command runs.
        PaneExtensions.CreateMapPaneAsync(ArcGIS.Desktop.Framework.FrameworkApplication.Panes, map).Wait();
        return map;
    }

    /// <summary>
    /// Sets the registry mapping for the asset type, given as its int value, to the layer name and
    /// to ASSETID as its ID field. Tests call it after ShowLayers has created the layer of that
    /// name.
    /// </summary>
    internal static void MapLayer(int type, string layer)
    {
        // The mapping is fetched from the singleton again for each setting.
        AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(type).LayerName = layer;
        AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(type).IDField = "ASSETID";
    }

    [Fact]
    public void TheCleanupSearchesFindTheParallelPipesAndMergeAVicinityJunctionInTheTwin()
    {
        // P3 joins the same two junctions as P2; J3, on P4 from J2, lies 0.05 from J1, and so
        // does J9, a feature the twin lacks.
        var project = WaterProject.Opened(network: WaterProject.Network.Replace("[VALVES]", " P3  J2  J1  500  150  100\n P4  J3  J2  500  150  100\n[VALVES]")
            .Replace("[RESERVOIRS]", " J3  14  2\n[RESERVOIRS]").Replace("[END]", " J3  0.05  0\n[END]"));
        // J1 lies at 0, J3 at 0.05 and J9 at -0.05. P3 is drawn from 100 back to 0, over P2, while
        // P4 is not drawn at all.
        var map = ShowLayers(project, new string[0], ("Junctions", "J1", new[] { 0.0 }, new double[0]), ("Junctions", "J3", new[] { 0.05 }, new double[0]), ("Junctions", "J9", new[] { -0.05 }, new double[0]),
            ("Pipes", "P1", new[] { -100.0, 0 }, new double[0]), ("Pipes", "P2", new[] { 0.0, 100 }, new double[0]), ("Pipes", "P3", new[] { 100.0, 0 }, new double[0]));
        MapLayer((int)WaterAssetType.Junction, "Junctions");
        MapLayer((int)WaterAssetType.Pipe, "Pipes");

        // The confirmation is answered "Yes".
        Drive(() => ModelModule.RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.SearchParallelPipe }), Answer("Yes"));

        // WaitFor looks for the summary message; project.Text is shown if the test fails.
        Assert.True(project.WaitFor("2 parallel pipes have been found."), project.Text);
        Assert.Equal(new[] { "P2", "P3" }, project.Messages.Where(m => m.Description == "Parallel pipe found.").Select(m => m.AssetID).OrderBy(id => id));
        var pipes = map.FindLayers("Pipes").OfType<FeatureLayer>().Single();
        // The layer selection is counted on the worker thread, with the WinForms messages pumped
        // between polls for up to 5000 ms. Both parallel pipes, P2 and P3, are expected to be
        // selected.
        Assert.True(SpinWait.SpinUntil(() => { System.Windows.Forms.Application.DoEvents(); return QueuedTask.Run(() => pipes.GetSelection().GetCount()).Result == 2; }, 5000));

        // The run ends when a progress status form reports its Completion task as complete.
        Drive(() => ModelModule.RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.MergeVicinityJunction }), Answer("Yes"),
            forms => forms.OfType<CyneTra.AssetModule.frmCreateProgressStatus>().Any(p => p.Completion.IsCompleted));

        // J3 is merged into J1, which takes over its demand and its pipe.
        Assert.Contains(project.Messages, m => m.AssetID == "J1" && m.Description == "1 vicinity junction(s) merged.");
        // J1's demand of 5 plus J3's 2 gives 7, and J2 keeps its 3.
        Assert.Equal(new[] { ("J1", 7f), ("J2", 3f) }, project.Model.Junctions.Select(j => (j.AssetId, j.Demand1)));
        // P4 ran from J3 to J2; after the merge it starts at J1.
        Assert.Equal(("J1", "J2"), project.Model.Pipes.Where(p => p.AssetId == "P4").Select(p => (p.FromNodeId, p.ToNodeId)).Single());
        // Only the merged J3 leaves the layer.
        var junctions = map.FindLayers("Junctions").OfType<FeatureLayer>().Single();
        // The rows are read on the worker thread and sorted, because the search order is not
        // fixed.
        Assert.Equal(new[] { "J1", "J9" }, QueuedTask.Run(() =>
        {
            using var rows = junctions.Search();
            var ids = new List<string>();
            while (rows.MoveNext()) ids.Add((string)rows.Current["ASSETID"]);
            return ids;
        }).Result.OrderBy(id => id));
    }

    [Fact]
    public void FixingCrossingPipesSplitsAPipeCrossedTwiceIntoPartsThatDoNotOverlap()
    {
        // P7 and P8 cross P2, 100 long, at 25 and 75.
        var project = WaterProject.Opened(network: WaterProject.Network.Replace("[VALVES]", " P7  J1  J2  500  150  100\n P8  J1  J2  500  150  100\n[VALVES]"));
        // P2 runs from J1 at 0 to J2 at 100; P7 and P8 exist only in the twin until they are added
        // below.
        var map = ShowLayers(project, new string[0], ("Junctions", "J1", new[] { 0.0 }, new double[0]), ("Junctions", "J2", new[] { 100.0 }, new double[0]),
            ("Pipes", "P2", new[] { 0.0, 100 }, new double[0]));
        var pipes = map.FindLayers("Pipes").OfType<FeatureLayer>().Single();
        // P7 and P8 are added as vertical lines from y -50 to 50 at x 25 and 75, so each crosses
        // P2 once.
        QueuedTask.Run(() =>
        {
            var table = pipes.GetFeatureClass();
            foreach (var (id, x) in new[] { ("P7", 25.0), ("P8", 75.0) })
            {
                using var buffer = table.CreateRowBuffer();
                buffer["ASSETID"] = id;
                buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(x, -50, SpatialReferences.WebMercator), MapPointBuilderEx.CreateMapPoint(x, 50, SpatialReferences.WebMercator) }, SpatialReferences.WebMercator);
                table.CreateRow(buffer).Dispose();
            }
        }).Wait();
        MapLayer((int)WaterAssetType.Junction, "Junctions");
        MapLayer((int)WaterAssetType.Pipe, "Pipes");

        Drive(() => ModelModule.RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.FixCrossingPipe }), Answer("Yes"),
            forms => forms.OfType<CyneTra.AssetModule.frmCreateProgressStatus>().Any(p => p.Completion.IsCompleted));

        // The pipes whose IDs start with P2 must add up to 100 within 3 decimals. For example,
        // splits at 25 and 75 give 25 + 50 + 25 = 100, and any overlap would exceed that.
        Assert.Equal(100, project.Model.Pipes.Where(p => p.AssetId.StartsWith("P2")).Sum(p => p.Length), 3);
    }

    [Fact]
    public async Task TheMapDisplayShowsTheChosenJunctionFieldOnAnOutputLayer()
    {
        // Here the project is constructed but not opened through WaterProject.Opened, unlike most
        // tests.
        var project = new WaterProject();
        // 3857 is the EPSG code of Web Mercator, the system ShowLayers draws in.
        await ModelModule.SilenceRunSimulation(3857);
        // The Data Explorer's time controls as a run leaves them, at the first hour.
        CyneTra.AssetModule.DocWinData.Instance.UpdateTimeControls();
        // Step 1 is the first hour.
        CyneTra.AssetModule.DocWinData.Instance.SetActiveTimeStep(1);
        var map = ShowLayers(project, new string[0], ("Junctions", "J1", new[] { 0.0 }, new double[0]), ("Junctions", "J2", new[] { 100.0 }, new double[0]),
            ("Pipes", "P1", new[] { -100.0, 0 }, new double[0]), ("Pipes", "P2", new[] { 0.0, 100 }, new double[0]));
        MapLayer((int)WaterAssetType.Junction, "Junctions");
        MapLayer((int)WaterAssetType.Pipe, "Pipes");
        // A node field is chosen and the link field is left empty, so only the junction output is
        // checked.
        AssetService.GetInstance().AssetRegInfo.MapDisplayInfo = new MapDisplayInfo { NodeField = "Elevation", LinkField = "" };

        // The dialog step clicks btnCreateMap, and the run ends once a "Junctions Output" layer
        // exists, group layers included.
        Drive(ModelModule.LuanchMapDisplay, Click("frmCreateMap", "btnCreateMap"), forms => map.FindLayers("Junctions Output", true).Any());

        var output = map.FindLayers("Junctions Output", true).OfType<FeatureLayer>().Single();
        var shown = QueuedTask.Run(() =>
        {
            using var rows = output.Search();
            var values = new Dictionary<string, double>();
            while (rows.MoveNext()) values[(string)rows.Current["AssetID"]] = Convert.ToDouble(rows.Current["Elevation"]);
            return values;
        }).Result;
        // The engine stand-in computes no results, so the field shown is an input the run keeps.
        Assert.Equal(new Dictionary<string, double> { ["J1"] = 10, ["J2"] = 12 }, shown);
    }

    [Fact]
    public void ANewTemperatureModelIsNamedEditedAndSavedInTheProject()
    {
        // No Data Explorer is open.
        CyneTra.AssetModule.DocWinData.Instance = null!;
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);

        // The name dialog gets "Summer" and the editor gets the title "Warm season". The editor
        // closes through BeginInvoke, so the close runs after the edit step returns. The last
        // prompt is answered "Yes".
        Drive(TemperatureModel.TemperatureUtl.CreateNewTemperatureModel,
            Click("frmCreateNewTemperatureModel", edit: f => SetText(f, "txtName", "Summer")),
            On("frmEditTempModel", f => { SetText(f, "txtTitle", "Warm season"); f.BeginInvoke(new Action(f.Close)); }),
            Answer("Yes"));

        // Exactly one temperature model file must exist after the run.
        Assert.Equal(new[] { "Summer" }, AssetService.GetInstance().GetTemperatureModelFiles());
        Assert.Equal("Warm season", AssetService.GetInstance().GetTemperatureModelInfo("Summer").Description);
        // With no Data Explorer open, the program opens one and lists the new model in it.
        var tree = Field<System.Windows.Forms.TreeView>(CyneTra.AssetModule.DocWinData.ExistingInstance!, "treeViewModel");
        // The child node's key is "TemperatureModel" followed by the model name.
        Assert.True(tree.Nodes["TemperatureModel"]!.Nodes.ContainsKey("TemperatureModelSummer"));
    }

    [Fact]
    public void TheSewerDemandAllocationLoadsTheMetersAsDryWeatherFlowOfTheNearestJunction()
    {
        // Meters M1 at x 3 and M2 at x 60 carry USAGE 4 and 8. No layer is registered, because the
        // dialog picks the field itself.
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        ShowLayers(project, new[] { "USAGE" }, ("Meters", "M1", new[] { 3.0 }, new[] { 4.0 }), ("Meters", "M2", new[] { 60.0 }, new[] { 8.0 }));

        // The allocation uses USAGE with a factor of 0.5 and a search distance of 10. The run ends
        // on the first "Dry weather flow" message.
        Drive(ModelModule.LuanchDemandManagementAsync,
            Click("frmSWMMDemandManagement", "btnAllocate", f =>
            {
                Field<System.Windows.Forms.ComboBox>(f, "cmbDemandField").SelectedItem = "USAGE";
                SetText(f, "txtFactor", "0.5");
                SetText(f, "txtSearchDistance", "10");
            }),
            forms => project.Messages.Any(m => m.Description.StartsWith("Dry weather flow")));

        // M1 is 3 away from MH1; M2 has no junction within 10.
        Assert.Contains(project.Messages, m => m.Description == "Dry weather flow was allocated to 1 junctions; 1 meters were skipped.");
        // The sewer network has a single junction, and its FLOW entry gets M1's share: 4 × 0.5 =
        // 2.
        var flow = ModelService.GetInstance().SWMMModelInfo.Junctions.Single().Inflows.DWFs.Single(d => d.Pollut == "FLOW");
        Assert.Equal(2, flow.Base, 6);
        // The chosen meter field is kept in the demand management settings.
        Assert.Equal("USAGE", AssetService.GetInstance().GetDemandManagementInfo().MeterDemandField);
    }

    /// <summary>
    /// Reads the named combo box from the form.
    /// </summary>
    static System.Windows.Forms.ComboBox Combo(System.Windows.Forms.Form f, string name) => Field<System.Windows.Forms.ComboBox>(f, name);

    // Runs the demand wizard on the meters' USAGE field, with the method chosen on its second page.
    static void RunTheMeterDemandWizard(Action<System.Windows.Forms.Form> chooseMethod)
    {
        // The junction and pipe layers are registered; the meter layer is picked by name on the
        // wizard's first page.
        MapLayer((int)WaterAssetType.Junction, "Junctions");
        MapLayer((int)WaterAssetType.Pipe, "Pipes");
        // The first page picks the meter option and the WaterMeters layer. The second page is
        // filled only once its field list holds USAGE, and both SelectNextPage calls must succeed.
        // The run ends on a completed progress form, after which the wizard is closed and the last
        // prompt is answered "Yes".
        Drive(ModelModule.LuanchDemandManagementAsync,
            On("frmDemandManagement", f => { Field<System.Windows.Forms.RadioButton>(f, "optMeter").Checked = true; Combo(f, "cmbMeterLayer").SelectedItem = "WaterMeters"; }),
            On("frmDemandManagement", f =>
            {
                Combo(f, "cmbMeterDemandFld").SelectedItem = "USAGE";
                chooseMethod(f);
                var wizard = Field<DevExpress.XtraWizard.WizardControl>(f, "wizardControl1");
                Assert.True(wizard.SelectNextPage() && wizard.SelectNextPage());
            }, ready: f => Combo(f, "cmbMeterDemandFld").Items.Contains("USAGE")),
            forms => forms.OfType<CyneTra.AssetModule.frmCreateProgressStatus>().Any(p => p.Completion.IsCompleted),
            On("frmDemandManagement", f => f.BeginInvoke(new Action(f.Close))), Answer("Yes"));
    }

    [Fact]
    public void TheWaterDemandWizardAddsEachMetersUseToItsDesignatedJunction()
    {
        var project = WaterProject.Opened();
        // One 0 per feature fills the USAGE field that every layer here has.
        double[] none = { 0 };
        // Both meters name J2 in their ID field.
        ShowLayers(project, new[] { "USAGE" }, ("Junctions", "J1", new[] { 0.0 }, none), ("Junctions", "J2", new[] { 100.0 }, none),
            ("Pipes", "P1", new[] { -100.0, 0 }, none), ("Pipes", "P2", new[] { 0.0, 100 }, none), ("WaterMeters", "J2", new[] { 90.0 }, new[] { 5.0 }), ("WaterMeters", "J2", new[] { 95.0 }, new[] { 2.0 }));
        // The meters' ASSETID field holds the junction ID, J2, and the assignment method at index
        // 2 is chosen.
        RunTheMeterDemandWizard(f =>
        {
            Combo(f, "cmbMeterJunctionIDFld").SelectedItem = "ASSETID";
            Combo(f, "cmbAssignMethod").SelectedIndex = 2;
        });

        var junctions = project.Model.Junctions.ToDictionary(j => j.AssetId);
        // J1 keeps its own demand of 5.
        Assert.Equal(5, junctions["J1"].Demand1, 3);
        // J2's 3 is increased by the meters' 5 and 2.
        Assert.Equal(3 + 5 + 2, junctions["J2"].Demand1, 3);
    }

    [Fact]
    public void TheWaterDemandWizardGivesTheClosestJunctionAMetersUseOnAPipeFromTheReservoir()
    {
        // R1 at -100 and J1 at 0 are P1's ends, so the meter at -90 is 90 from J1.
        var project = WaterProject.Opened();
        double[] none = { 0 };
        // The meter lies on P1, 10 from its from-node R1, which is a reservoir and takes no demand.
        ShowLayers(project, new[] { "USAGE" }, ("Junctions", "J1", new[] { 0.0 }, none), ("Junctions", "J2", new[] { 100.0 }, none),
            ("Pipes", "P1", new[] { -100.0, 0 }, none), ("Pipes", "P2", new[] { 0.0, 100 }, none), ("WaterMeters", "M1", new[] { -90.0 }, new[] { 4.0 }));
        // The methods at index 1 for assignment and index 2 for allocation are chosen.
        RunTheMeterDemandWizard(f =>
        {
            Combo(f, "cmbAssignMethod").SelectedIndex = 1;
            Combo(f, "cmbAllocateMethod").SelectedIndex = 2;
        });

        // The demand goes to J1 instead of R1, so J1 has 5 + 4.
        Assert.Equal(5 + 4, project.Model.Junctions.Single(j => j.AssetId == "J1").Demand1, 3);
    }

    [Fact]
    public void TheTwinEditorsCalculateDemandWithEqualsSetsEachJunctionsDemandToTheValue()
    {
        var project = WaterProject.Opened();

        // The sign-in is disposed once the editor is closed. Operation index 0 with value 4 is
        // applied to every junction.
        using (WaterProject.SignIn())
            Drive(() => ModelModule.TwinEditorAsync((int)WaterAssetType.Junction), Click("frmTwinEditor", "btnDemandFld"),
                Click("frmCalculateDemand", "okButton", f => { Field<System.Windows.Forms.ComboBox>(f, "cmbOperation").SelectedIndex = 0; SetText(f, "txtValue", "4"); }),
                On("frmTwinEditor", f => f.BeginInvoke(new Action(f.Close))));

        // Both junctions end with a demand of exactly 4, whatever they had before.
        Assert.Equal(new[] { 4f, 4f }, project.Model.Junctions.Select(j => j.Demand1));
    }

    [Fact]
    public void DeletingATwinEditorsRowTakesItOutOfTheModelAndMarksTheTwinChanged()
    {
        var project = WaterProject.Opened();
        // The flag is cleared first, so the assert shows that the deletion set it.
        AssetService.GetInstance().IsDigitalTwinDirty = false;

        using (WaterProject.SignIn())
            Drive(() => ModelModule.TwinEditorAsync((int)WaterAssetType.Junction),
                Click("frmTwinEditor", "btnDelete", f => Field<DevExpress.XtraGrid.Views.Grid.GridView>(f, "gridViewReport").SelectRow(0)),
                Answer("Yes"), On("frmTwinEditor", f => f.BeginInvoke(new Action(f.Close))));

        // Only J2 remains in the twin.
        Assert.Equal(new[] { "J2" }, project.Model.Junctions.Select(j => j.AssetId));
        Assert.True(AssetService.GetInstance().IsDigitalTwinDirty);
    }

    [Fact]
    public void ClearingTheTwinEditorsDemandsMarksTheTwinChanged()
    {
        var project = WaterProject.Opened();
        // The flag is cleared first, so the assert shows that the clearing set it.
        AssetService.GetInstance().IsDigitalTwinDirty = false;

        using (WaterProject.SignIn())
            Drive(() => ModelModule.TwinEditorAsync((int)WaterAssetType.Junction), Click("frmTwinEditor", "btnClearDemand"),
                Answer("Yes"), On("frmTwinEditor", f => f.BeginInvoke(new Action(f.Close))));

        // Both junctions' demands become 0.
        Assert.Equal(new[] { 0f, 0f }, project.Model.Junctions.Select(j => j.Demand1));
        Assert.True(AssetService.GetInstance().IsDigitalTwinDirty);
    }

    [Fact]
    public void PopulatingConnectivityFillsALinksEmptyEndsWithTheNodesAtItsLineEnds()
    {
        var project = WaterProject.Opened();
        // The pipe object is kept so that its ends can be read after the run.
        var pipe = project.Model.Pipes.Single(p => p.AssetId == "P2");
        // Both of P2's ends are blanked in the twin before the layers are drawn.
        pipe.FromNodeId = pipe.ToNodeId = "";
        ShowLayers(project, new string[0], ("Junctions", "J1", new[] { 0.0 }, new double[0]), ("Junctions", "J2", new[] { 100.0 }, new double[0]),
            ("Pipes", "P1", new[] { -100.0, 0 }, new double[0]), ("Pipes", "P2", new[] { 0.0, 100 }, new double[0]));
        MapLayer((int)WaterAssetType.Junction, "Junctions");
        MapLayer((int)WaterAssetType.Pipe, "Pipes");

        // The command is published through PublishedCommandTests, and the run ends on a completed
        // progress form.
        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.PopulateConnectivity }),
            Click("frmPopulateConnectivity", "btnPopulate"),
            forms => forms.OfType<CyneTra.AssetModule.frmCreateProgressStatus>().Any(p => p.Completion.IsCompleted));

        // P1, whose ends are set, is left as it is.
        Assert.Contains(project.Messages, m => m.Description == "Total number of pipes updated: 1");
        // P2's line runs from 0 to 100, which is where J1 and J2 lie.
        Assert.Equal(("J1", "J2"), (pipe.FromNodeId, pipe.ToNodeId));
    }

    [Fact]
    public void ASelectedValveOffersToPopulateTheConnectivityOfTheSelectedLinksOnly()
    {
        var project = WaterProject.Opened();
        // Only a valve layer exists, with V1 at x 50.
        var map = ShowLayers(project, new string[0], ("Valves", "V1", new[] { 50.0 }, new double[0]));
        MapLayer((int)WaterAssetType.Valve, "Valves");
        var valves = map.FindLayers("Valves").OfType<FeatureLayer>().Single();
        // V1 is selected before the command runs.
        QueuedTask.Run(() => valves.Select(new QueryFilter { WhereClause = "AssetID = 'V1'" })).Wait();

        // The dialog is closed once its chkSelection box reads checked.
        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.PopulateConnectivity }),
            On("frmPopulateConnectivity", f => f.Close(), f => Field<System.Windows.Forms.CheckBox>(f, "chkSelection").Checked));
    }

    [Fact]
    public void CalculatingInvertsTracesUpFromTheOutfallAlongEachConduitsSlope()
    {
        // MH1's invert is blank.
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork.Replace("MH1  100", "MH1  0"));
        // C1 is drawn 100 long; the 400 used below comes from the twin.
        ShowLayers(project, new[] { "SLOPE" }, ("Conduits", "C1", new[] { 0.0, 100 }, new[] { 0.01 }));
        MapLayer((int)SewerAssetType.Conduit, "Conduits");

        // The calculate step waits until cmbFlopeField shows SLOPE. Traced: 95 + 400 × 0.01 + 0.1
        // = 99.1 for MH1.
        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.CalculateInvertEntry }),
            Click("frmCalculateInvert", "btnCalculateInvert", ready: f => Field<System.Windows.Forms.ComboBox>(f, "cmbFlopeField").Text == "SLOPE"),
            forms => project.Messages.Any(m => m.Description == "Junction inverts have been populated."));

        // OF1 lies at 95 and C1 is 400 long at a slope of 0.01, with the default drop of 0.1.
        Assert.Equal(99.1, ModelService.GetInstance().SWMMModelInfo.Junctions.Single().Elevation, 6);
    }

    [Fact]
    public void RedrawingTheMapRewritesItsLayersFromTheTwin()
    {
        var project = WaterProject.Opened();
        // J2 moves to 150 in the twin only, while the layer draws it at 100.
        project.Model.Junctions.Single(j => j.AssetId == "J2").X = 150;
        // FromNodeId and ToNodeId become text fields that the redraw fills.
        var map = ShowLayers(project, new[] { "FromNodeId", "ToNodeId" }, ("Junctions", "J1", new[] { 0.0 }, new double[0]), ("Junctions", "J2", new[] { 100.0 }, new double[0]),
            ("Pipes", "P1", new[] { -100.0, 0 }, new double[0]), ("Pipes", "P2", new[] { 0.0, 100 }, new double[0]));
        MapLayer((int)WaterAssetType.Junction, "Junctions");
        MapLayer((int)WaterAssetType.Pipe, "Pipes");

        // The publish runs while the UI thread is owned by the test.
        using (UiThread.Own()) PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.RedrawAllMap });

        Assert.True(project.WaitFor("Map redraw completed."), project.Text);
        // Each pipe is read as its ID, its two node IDs and the X of its last point.
        var pipes = QueuedTask.Run(() =>
        {
            using var rows = map.FindLayers("Pipes").OfType<FeatureLayer>().Single().Search();
            var links = new List<(string, string, string, double)>();
            while (rows.MoveNext()) links.Add(((string)rows.Current["AssetID"], (string)rows.Current["FromNodeId"], (string)rows.Current["ToNodeId"], ((Polyline)((Feature)rows.Current).GetShape()).Points.Last().X));
            return links;
        }).Result;
        // J2 has moved in the twin, and P2 ends where it now lies.
        Assert.Equal(new[] { ("P1", "R1", "J1", 0.0), ("P2", "J1", "J2", 150.0) }, pipes.OrderBy(p => p.Item1));
    }

    [Fact]
    public async Task RefreshMapRewritesTheSewerTwinDisplay()
    {
        // The project is constructed but not opened, and its model is read from Base.inp below.
        var project = new WaterProject(AssetCategory.Sewer, WaterProject.SewerNetwork);
        string error = "";
        ModelService.GetInstance().SWMMModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(Path.Combine(project.Folder, "Base.inp"), ref error);
        // A silent run in Web Mercator must succeed before any display is made.
        Assert.True(await ModelModule.RunSWMMModel(3857, bSilenceRun: true), project.Text);
        // MH1 lies at 0 and C1 runs from 0 to 100.
        var map = ShowLayers(project, new string[0], ("Junctions", "MH1", new[] { 0.0 }, new double[0]), ("Conduits", "C1", new[] { 0.0, 100 }, new double[0]));
        MapLayer((int)SewerAssetType.Junction, "Junctions");
        MapLayer((int)SewerAssetType.Conduit, "Conduits");
        // Flow is shown on the links over every time step.
        var display = new MapDisplayInfo { LinkField = "Flow", ShowCurrentTimeStepOnly = false };
        AssetService.GetInstance().AssetRegInfo.MapDisplayInfo = display;
        // This call creates the "Conduits Output" layer that is read below.
        Assert.True(await CyneTra.AssetModule.MapDisplayUtl.CreateDigitalTwinMapDisplay(display));
        var output = map.FindLayers("Conduits Output", true).OfType<FeatureLayer>().Single();
        // Each output conduit is written as its ID, an @, and the X of its last point, joined with
        // commas.
        string Ids() => QueuedTask.Run(() =>
        {
            using var rows = output.Search();
            var ids = new List<string>();
            while (rows.MoveNext()) ids.Add(rows.Current["AssetID"] + "@" + ((Polyline)((Feature)rows.Current).GetShape()).Points.Last().X);
            return string.Join(",", ids);
        }).Result;
        // The snapshot is taken before the outfall moves.
        string before = Ids();
        // The conduit's outfall moves in the twin.
        ModelService.GetInstance().SWMMModelInfo.Outfalls.Single().X = 150;

        // The ribbon's Refresh Map.
        ModelModule.RefreshColorMap(false);

        // The UI thread stays owned for the rest of the test, and the polling stops after 10000 ms
        // with before as the failure text.
        using var ui = UiThread.Own();
        Assert.True(SpinWait.SpinUntil(() => { System.Windows.Forms.Application.DoEvents(); return Ids() != before; }, 10000), before);
        // The redrawn conduit ends at the outfall's new X of 150.
        Assert.Equal("C1@150", Ids());
    }
}
