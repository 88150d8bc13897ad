/*
 * Runs the model jobs end to end. Each test builds a WaterProject, a folder of its own holding a
 * Base.inp network, then calls one ModelModule entry or service. It then checks three things: the
 * files the run writes into that folder, the messages the project collects, and the values left in
 * the twin held by ModelService. The tests share the process-wide ModelService, AssetService and
 * ProjectService instances, so a test that sets ProgressStatusInfo clears it again at its end.
 * SaveSelection writes a named selection as JSON under the project's Selection folder, and the
 * outage, fire-flow and criticality runs are then pointed at it by that name.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Prism.Events;
using Prism.Unity;
using Unity;
using Xunit;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The model jobs through their ModelModule entries, on a small water network the test writes
/// into a project folder of its own and runs through the engine stand-ins.
/// </summary>
public class ModelJobTests
{
    [Fact]
    public async Task TheSilentRunCommandRunsTheBaseScenarioAndReadsItsResultsBack()
    {
        var project = new WaterProject();

        // 3857 is passed as the WKID, and the WKid check below shows the run stamps it on the
        // model it reads back.
        await ModelModule.SilenceRunSimulation(3857);

        Assert.Contains(project.Messages, m => m.Description == "Run was successful on scenario 'Base'.");
        // The sequence comparison pins both the junction IDs and their order, J1 then J2.
        Assert.Equal(new[] { "J1", "J2" }, project.Model.Junctions.Select(j => j.AssetId));
        Assert.Equal(3857, project.Model.WKid);
        // project.Text is given as the assertion message, so a missing output file prints the
        // project's text with the failure.
        Assert.True(File.Exists(Path.Combine(project.Folder, "Base.out")), project.Text);
        Assert.True(File.Exists(Path.Combine(project.Folder, "Base.run")), project.Text);
    }

    [Fact]
    public void APipeOutageRunHandsTheEngineTheSelectedPipesAndItsSavedResultsFillTheReport()
    {
        var project = WaterProject.Opened();
        // SignIn returns a disposable, so the using keeps the sign-in in effect for the whole
        // test.
        using var user = WaterProject.SignIn();
        // The saved selection "Out" holds pipe P2 alone, and the outage form is pointed at it
        // through cmbPipeSelection.
        SaveSelection(project, "Out", (WaterAssetType.Pipe, "P2"));
        List<OutagePipeInfo>? rows = null;

        // The first step types Out into cmbPipeSelection and clicks Run. The second closes
        // frmPipeOutage through BeginInvoke, so the close is queued on the form's message loop
        // rather than run inside the step, and it waits until the private m_pOutageInfo lists at
        // least one outage pipe. Yes answers the prompt that follows.
        Dialogs.Drive(ModelModule.RunPipeOutage, Dialogs.Click("frmPipeOutage", "btnRun", f => Dialogs.SetText(f, "cmbPipeSelection", "Out")),
            Dialogs.On("frmPipeOutage", f => f.BeginInvoke(new Action(f.Close)), f => Dialogs.Field<PipeOutageInfo>(f, "m_pOutageInfo").OutagePipes?.Count > 0),
            Dialogs.Answer("Yes"));
        // The report's grid data source is read once it is non-null, then cast to the list type it
        // is bound to before the form is closed.
        Dialogs.Drive(ModelModule.RunPipeOutageReport, Dialogs.On("frmPipeOutageReport", f => { rows = (List<OutagePipeInfo>)Dialogs.Field<DevExpress.XtraGrid.GridControl>(f, "gridPipe").DataSource; f.Close(); },
            f => Dialogs.Field<DevExpress.XtraGrid.GridControl>(f, "gridPipe").DataSource != null));

        // The engine's outage input holds the selected pipe alone, then the pressure floor for all junctions.
        Assert.Equal(new[] { "P2\t0\t12", "ALL\t20" }, File.ReadAllLines(Path.Combine(project.Folder, "Base.poi")));
        // The engine stand-in's pressures are all zero, so the first junction checked is the critical one.
        var row = Assert.Single(rows!);
        // One tuple comparison checks the pipe, its critical node, that node's pressure and
        // LowPressNode together.
        Assert.Equal(("P2", "J1", 0.0, 0), (row.AssetID, row.CriticalNodeID, row.CriticalPressure, row.LowPressNode));
        string error = "";
        // "None" names no saved selection file, so RunPipeOutage returns false and logs the
        // empty-selection message checked next.
        Assert.False(ModelModule.RunPipeOutage(new PipeOutageInfo { PipeSelectionID = "None" }, ref error));
        Assert.Contains(project.Messages, m => m.Description == "Outage pipe saved selection is empty.");
    }

    /// <summary>
    /// Writes a selection file the runs find by name. The assets are grouped by type, and each
    /// group gets 1-based long keys in the order given. For example, (Junction, J2) and (Pipe, P1)
    /// become two groups, each holding the single entry (1, ID).
    /// </summary>
    internal static void SaveSelection(WaterProject project, string name, params (WaterAssetType Type, string Id)[] assets)
    {
        var selection = new SelectionInfo(true);
        // Grouping gives one SetAssetSelection call per asset type, keyed by the type's int value.
        foreach (var group in assets.GroupBy(a => a.Type))
            selection.SetAssetSelection((int)group.Key, group.Select((a, i) => ((long)i + 1, a.Id)).ToList());
        // CreateDirectory does nothing when the folder exists, so several selections can be saved
        // in one test.
        Directory.CreateDirectory(Path.Combine(project.Folder, "Selection"));
        File.WriteAllText(Path.Combine(project.Folder, "Selection", name + ".json"), Newtonsoft.Json.JsonConvert.SerializeObject(selection));
    }

    [Fact]
    public async Task AFireFlowZoneRunHandsTheEngineItsHydrantsAndTheSelectedChecks()
    {
        var project = new WaterProject();
        Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(project.Folder, "Base.inp")), project.Text);
        SaveSelection(project, "Checks", (WaterAssetType.Junction, "J2"), (WaterAssetType.Pipe, "P1"));
        // The zone has one hydrant, J1, asking a demand of 50. Its option applies the saved
        // selection Checks, whose junction J2 and pipe P1 become the assets checked.
        var zone = new FireflowZoneInfo
        {
            Name = "Zone A",
            FireflowRecords = new List<FireflowRecord> { new FireflowRecord { AssetId = "J1", Demand = 50 } },
            FireflowOption = new FireflowOption { ApplySelection = true, SavedSelectionID = "Checks" },
        };

        // The results are written back into zone.FireflowRecords, which is why the record is read
        // from this same zone object below.
        Assert.True(await ModelModule.RunWaterModel(bForceFireflowRun: true, nWKid: 3857, bSilenceRun: true, pFFZoneInfo: zone), project.Text);

        // Base.ffi lines are tab separated. A hydrant line starts with its ID and demand, and each
        // checked asset's line ends with its type, which is how the JUNCTION and PIPE filters tell
        // them apart.
        string[] input = File.ReadAllLines(Path.Combine(project.Folder, "Base.ffi"));
        Assert.StartsWith("J1\t50\t", input[0]);
        Assert.Equal(new[] { "J2" }, input.Where(l => l.EndsWith("\tJUNCTION")).Select(l => l.Split('\t')[0]));
        Assert.Equal(new[] { "P1" }, input.Where(l => l.EndsWith("\tPIPE")).Select(l => l.Split('\t')[0]));
        // The engine stand-in's flows and pressures are zero: the hydrant is at high risk, the first checks critical.
        var result = zone.FireflowRecords.Single();
        // The tuple pins the critical junction, the critical pipe, the available flow and the
        // rating in one check.
        Assert.Equal(("J2", "P1", 0f, "High Risk"), (result.CJnt, result.CPipe, result.FireAvailableFlow, result.FireSaftyRating));
    }

    [Fact]
    public async Task ASewerRunReadsTheNetworkRunsTheSewerEngineAndKeepsTheModel()
    {
        var project = new WaterProject(AssetCategory.Sewer, WaterProject.SewerNetwork);
        // The sewer twin as an import leaves it: the model read from the project's input file.
        string error = "";
        // The sewer model is read from Base.inp into ModelService before the run; any parse error
        // lands in error, which is not asserted.
        ModelService.GetInstance().SWMMModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(Path.Combine(project.Folder, "Base.inp"), ref error);

        // The run returns false on failure, and project.Text is shown with it.
        Assert.True(await ModelModule.RunSWMMModel(3857, bSilenceRun: true), project.Text);

        // The model is read back from ModelService after the run, so the WKID and conduit checks
        // see the instance the run leaves there.
        var model = ModelService.GetInstance().SWMMModelInfo;
        Assert.Equal(3857, model.WKid);
        Assert.Equal(new[] { "C1" }, model.Conduits.Select(c => c.AssetId));
        Assert.Contains(project.Messages, m => m.Description == "Run was successful on scenario 'Base'.");
        Assert.True(File.Exists(Path.Combine(project.Folder, "Base.out")));
        Assert.True(File.Exists(Path.Combine(project.Folder, "Base.run")));
    }

    [Fact]
    public async Task AContourMapRequestInterpolatesTheJunctionValuesIntoAContourRaster()
    {
        var project = new WaterProject();
        Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(project.Folder, "Base.inp")), project.Text);
        // An empty .aprx file is written so that Project.OpenAsync has a project file at this path
        // to open.
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        await ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx"));
        // The project's geodatabase, which the host keeps beside the project.
        var gdbPath = new ArcGIS.Core.Data.FileGeodatabaseConnectionPath(new Uri(ProjectService.GetInstance().GetProjectKey() + ".gdb"));
        // CreateGeodatabase returns an open Geodatabase; disposing it at once leaves the path free
        // for the contour service and the later check to open.
        ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(gdbPath).Dispose();
        var map = ArcGIS.Desktop.Mapping.MapFactory.Instance.CreateMap("Network");
        // The map is shown in a pane so the service has a map to add the contour raster layer to;
        // the layer checks below look in this map.
        await ArcGIS.Desktop.Mapping.PaneExtensions.CreateMapPaneAsync(ArcGIS.Desktop.Framework.FrameworkApplication.Panes, map);

        // Only Field is set. The checks show what the service does: it takes the two junctions as
        // its scope and writes Contour.tif into the project folder. It adds that raster as a
        // layer, and it keeps the DataPoints feature class in the geodatabase without adding it to
        // the map.
        var result = await new ContourMap.ContourMapService().CreateAsync(new ContourMap.ContourMapCreateRequest { Field = "Elevation" });

        Assert.True(result.Success, result.FailureReason);
        Assert.Equal(2, result.ScopeCount);
        Assert.StartsWith("Idw_", result.IdwTool);
        // The returned path may use backslashes, so they are turned into slashes before comparing
        // it with Path.Combine's result.
        Assert.Equal(Path.Combine(project.Folder, "Contour.tif"), result.OutputRasterPath.Replace('\\', '/'));
        Assert.True(File.Exists(Path.Combine(project.Folder, "Contour.tif")));
        Assert.Single(map.FindLayers("Contour.tif", true));
        Assert.Empty(map.FindLayers("DataPoints", true));
        using var gdb = new ArcGIS.Core.Data.Geodatabase(gdbPath);
        using var points = gdb.OpenDataset<ArcGIS.Core.Data.FeatureClass>("DataPoints");
        Assert.Equal(2, points.GetCount());
    }

    [Fact]
    public async Task ValveCriticalityNeedsTheTwinAndThePipeLayerToSplitThePipesAtTheValves()
    {
        var project = new WaterProject();
        var registration = AssetService.GetInstance().AssetRegInfo;
        // An empty WaterModelInfo in ModelService is what makes RunAsync fail first, with "The
        // digital twin is empty.".
        ModelService.GetInstance().ModelInfo = new WaterModelInfo();
        var empty = await Assert.ThrowsAnyAsync<InvalidOperationException>(() => ValveCriticalityExecutionService.RunAsync(registration, new OptionBreakConsequence()));
        Assert.Equal("The digital twin is empty.", empty.Message);

        Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(project.Folder, "Base.inp")), project.Text);
        // A pipe layer that the active map (if any) doesn't hold.
        registration.LayerMappingInfo((int)WaterAssetType.Pipe).LayerName = "Pipes";
        // With the twin loaded, the next failure is the pipe layer. "Pipes" names no layer the run
        // can find, giving ReasonCode sourceInvalid.
        var noLayer = await Assert.ThrowsAsync<ValveCriticalityExecutionException>(() => ValveCriticalityExecutionService.RunAsync(registration, new OptionBreakConsequence()));
        Assert.Equal("sourceInvalid", noLayer.ReasonCode);
        Assert.Equal("Could not locate pipe layer.", noLayer.Message);
    }

    [Fact]
    public async Task PipeCriticalityBreaksEachPipeAndRecordsWhatItCutsOff()
    {
        var project = new WaterProject();
        Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(project.Folder, "Base.inp")), project.Text);
        // The criticality form's worker, as it hands it to the run.
        using var worker = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        // The same progress object, carrying the worker and a DoWorkEventArgs with no argument, is
        // also set on ModelService, so both hold one instance.
        var progress = new ProgressStatusInfo("Pipe Criticality Analysis") { Worker = worker, WorkEventArgs = new System.ComponentModel.DoWorkEventArgs(null) };
        ModelService.GetInstance().ProgressStatusInfo = progress;

        // With these flags the run performs the pipe breaks checked below, and project.Text
        // explains a false result.
        Assert.True(await ModelModule.RunWaterModel(nWKid: 3857, bSkipMainSim: true, bRunResilence: true, bSkipPopupMsg: true, pProgressStatusInfo: progress), project.Text);

        var pipes = project.Model.Pipes.ToDictionary(p => p.AssetId);
        // Breaking the pipe from the reservoir cuts off both junctions; breaking P2 cuts off J2 alone.
        Assert.Equal(2, pipes["P1"].ImpactedJunctions);
        // Precision 3 allows for float rounding in the summed demand. 8 is both junctions' demand
        // together and 3 is J2's alone, so J1 carries 5.
        Assert.Equal(8, pipes["P1"].ImpactedDmd, 3);
        Assert.Equal(1, pipes["P2"].ImpactedJunctions);
        Assert.Equal(3, pipes["P2"].ImpactedDmd, 3);
        Assert.True(pipes["P2"].ServiceDisrupted);
        // Clears the shared progress info so a later test does not start with this worker still
        // set.
        ModelService.GetInstance().ProgressStatusInfo = null;
    }

    [Fact]
    public async Task PipeCriticalityOnASavedSelectionBreaksItsPipesAlone()
    {
        var project = new WaterProject();
        Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(project.Folder, "Base.inp")), project.Text);
        SaveSelection(project, "Mains", (WaterAssetType.Pipe, "P2"));
        // As the criticality form leaves the registration when pipes in a saved selection are chosen.
        var registration = AssetService.GetInstance().AssetRegInfo;
        (registration.RunBreakTarget, registration.RunBreakSelectionID) = (ResilienceTarget.PIPES_IN_SELECTION, "Mains");
        using var worker = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        var progress = new ProgressStatusInfo("Pipe Criticality Analysis") { Worker = worker, WorkEventArgs = new System.ComponentModel.DoWorkEventArgs(null) };
        ModelService.GetInstance().ProgressStatusInfo = progress;

        Assert.True(await ModelModule.RunWaterModel(nWKid: 3857, bSkipMainSim: true, bRunResilence: true, bSkipPopupMsg: true, pProgressStatusInfo: progress), project.Text);

        // Breaking P2 cuts off J2; P1, left out of the selection, is not broken.
        Assert.Equal(new[] { 0, 1 }, project.Model.Pipes.Select(p => p.ImpactedJunctions));
        ModelService.GetInstance().ProgressStatusInfo = null;
    }

    [Fact]
    public async Task TheSummaryExportWritesTheRunResultsToCsvFiles()
    {
        var project = new WaterProject();
        await ModelModule.SilenceRunSimulation(3857);

        // The export follows a silent run, so there are results to write.
        ModelModule.ExportExportSummaryToCsv();

        Assert.Contains(project.Messages, m => m.Description == "Digital twin output has been exported to " + project.Folder);
        string[] pipes = File.ReadAllLines(Path.Combine(project.Folder, "Pipe.csv"));
        Assert.Equal(3, pipes.Length);
        // pipes[2], the third line of the three, holds P2.
        Assert.Contains("P2", pipes[2]);
    }

    [Fact]
    public async Task ASimpleControlEditedIntoTheTwinGoesIntoTheRegeneratedInputOfTheNextRun()
    {
        var project = new WaterProject();
        Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(project.Folder, "Base.inp")), project.Text);
        var controls = new List<Control>();
        // TryParse turns the control text into Control objects against the twin and reports any
        // failure in error. Apply then puts them into the twin, and the next run writes them into
        // the regenerated Base.inp.
        Assert.True(SimpleControlService.TryParse(project.Model, new[] { "LINK P2 CLOSED AT TIME 1" }, controls, out string error), error);
        SimpleControlService.Apply(project.Model, controls);

        await ModelModule.SilenceRunSimulation(3857);

        Assert.Contains(project.Messages, m => m.Description == "Run was successful on scenario 'Base'.");
        string input = File.ReadAllText(Path.Combine(project.Folder, "Base.inp"));
        // [^\[]* lets anything but a new section start lie between [CONTROLS] and the control, so
        // the match fails if the control lands in another section.
        Assert.Matches(@"\[CONTROLS\][^\[]*LINK P2 CLOSED AT TIME 1", input);
    }

    [Fact]
    public async Task TheFireFlowOptionsFormShowsTheOptionsAndOkWritesTheEditsBack()
    {
        var project = new WaterProject();
        Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(project.Folder, "Base.inp")), project.Text);
        SaveSelection(project, "Checks", (WaterAssetType.Junction, "J2"));
        var option = new FireflowOption { ApplySelection = true, SavedSelectionID = "Checks", MinPressure = 20 };

        using var form = new frmFireflowOption();
        Assert.True(await form.Init(option));
        // Reads a private instance field by reflection. If the field is renamed, GetField returns
        // null and the null-forgiving access throws.
        T Field<T>(string name) => (T)form.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(form)!;
        Assert.Equal("Checks", Field<System.Windows.Forms.Control>("cmbSelection").Text);
        Assert.Equal(20, CyneTra.Core.Utl.StringHandling.Str2Dbl(Field<System.Windows.Forms.Control>("txtMinPressure").Text));
        Field<System.Windows.Forms.Control>("txtMinPressure").Text = "35";
        // okButton_Click is private, so it is invoked by reflection with a null sender and empty
        // args.
        form.GetType().GetMethod("okButton_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(form, new object?[] { null, EventArgs.Empty });

        Assert.True(form.m_bOK);
        // The option object is updated in place: MinPressure takes the edited 35, while the
        // selection settings pass through unchanged.
        Assert.Equal(35f, option.MinPressure);
        Assert.True(option.ApplySelection);
        Assert.Equal("Checks", option.SavedSelectionID);
    }

    [Fact]
    public async Task ValveCriticalitySplitsThePipesAtTheValvesAndFindsThePounds()
    {
        var project = new WaterProject();
        Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(project.Folder, "Base.inp")), project.Text);
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        await ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx"));
        var sr = ArcGIS.Core.Geometry.SpatialReferences.WebMercator;
        // A separate net.gdb holds this test's layers, all in Web Mercator with a 20-character
        // ASSETID text field.
        using var gdb = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(new ArcGIS.Core.Data.FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "net.gdb"))));
        var schema = new ArcGIS.Core.Data.DDL.SchemaBuilder(gdb);
        foreach (var (name, type) in new[] { ("Pipes", ArcGIS.Core.Geometry.GeometryType.Polyline), ("Valves", ArcGIS.Core.Geometry.GeometryType.Point), ("Customers", ArcGIS.Core.Geometry.GeometryType.Point) })
            schema.Create(new ArcGIS.Core.Data.DDL.FeatureClassDescription(name, new[] { ArcGIS.Core.Data.DDL.FieldDescription.CreateStringField("ASSETID", 20) }, new ArcGIS.Core.Data.DDL.ShapeDescription(type, sr)));
        Assert.True(schema.Build());
        // At gives a point on the x axis. So P1 runs from -100 to 0 and P2 from 0 to 100, V1 sits
        // at 50 on P2, and C1 at 80.
        ArcGIS.Core.Geometry.MapPoint At(double x) => ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(x, 0, sr);
        void Add(string layer, string id, ArcGIS.Core.Geometry.Geometry shape)
        {
            // Each Add opens and disposes its own dataset and row buffer, and disposes the row it
            // creates.
            using var features = gdb.OpenDataset<ArcGIS.Core.Data.FeatureClass>(layer);
            using var buffer = features.CreateRowBuffer();
            buffer["ASSETID"] = id;
            buffer["SHAPE"] = shape;
            features.CreateRow(buffer).Dispose();
        }
        Add("Pipes", "P1", ArcGIS.Core.Geometry.PolylineBuilderEx.CreatePolyline(new[] { At(-100), At(0) }, sr));
        Add("Pipes", "P2", ArcGIS.Core.Geometry.PolylineBuilderEx.CreatePolyline(new[] { At(0), At(100) }, sr));
        Add("Valves", "V1", At(50));
        Add("Customers", "C1", At(80));
        var map = ArcGIS.Desktop.Mapping.MapFactory.Instance.CreateMap("Network");
        foreach (var name in new[] { "Pipes", "Valves", "Customers" })
            ArcGIS.Desktop.Mapping.LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<ArcGIS.Core.Data.FeatureClass>(name), map, 0, name);
        await ArcGIS.Desktop.Mapping.PaneExtensions.CreateMapPaneAsync(ArcGIS.Desktop.Framework.FrameworkApplication.Panes, map);
        var registration = AssetService.GetInstance().AssetRegInfo;
        // The registration points pipes, valves and customers at these layers by name, with
        // ASSETID as the pipe and valve ID field.
        registration.LayerMappingInfo((int)WaterAssetType.Pipe).LayerName = "Pipes";
        registration.LayerMappingInfo((int)WaterAssetType.Pipe).IDField = "ASSETID";
        registration.IsolationValveLayer = "Valves";
        registration.IsolationValveIDFld = "ASSETID";
        registration.IsolationCustomerLayer = "Customers";

        // RunAsync returns the result and the IDs of the pipes it evaluated. Splitting P2 at V1
        // names its second half P2_PART2.
        var (result, evaluated) = await ValveCriticalityExecutionService.RunAsync(registration, new OptionBreakConsequence());

        // The valve on P2 splits it in two, and closing it parts the network into two pounds.
        Assert.Equal(new[] { "P1", "P2", "P2_PART2" }, evaluated.OrderBy(id => id));
        // Each pound's pipe IDs are sorted and joined, then the pounds are sorted, so the check
        // ignores order. P1 with P2's first half lies on one side of V1, and P2_PART2 on the
        // other.
        Assert.Equal(new[] { "P1,P2", "P2_PART2" }, result.PoundInfos.Select(p => string.Join(",", p.PipeIDs.OrderBy(id => id))).OrderBy(p => p));
        Assert.True(ValveCriticalityExecutionService.IsIsolationSuccessful(result, evaluated));

        // With the selection applied and one pipe selected, only that pipe's pieces are evaluated.
        await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => map.FindLayers("Pipes").OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().Single().Select(new ArcGIS.Core.Data.QueryFilter { WhereClause = "ASSETID = 'P2'" }));
        registration.IsolationApplyPipeSelection = true;
        (_, evaluated) = await ValveCriticalityExecutionService.RunAsync(registration, new OptionBreakConsequence());
        // Only P2 and its split piece are evaluated; P1 is left out.
        Assert.Equal(new[] { "P2", "P2_PART2" }, evaluated.OrderBy(id => id));
    }
}
