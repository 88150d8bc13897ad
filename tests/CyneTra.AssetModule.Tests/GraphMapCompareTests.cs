/*
 * Checks the asset module's graph forms, map displays and scenario comparison against a tiny water
 * or sewer model whose run results are known in advance. The helpers put the model into the
 * ModelService singleton and write a matching binary output file where AssetService keeps the
 * "Base" scenario's results, so each form reads known numbers. Tests in the "AssetModule"
 * collection share the AssetService, ModelService and ProjectService singletons, so each test
 * resets the state it set in a finally block. Map tests build on a RiskProject, and dialog tests
 * run through AssetFormTests.Drive. Drive's callbacks return false until the window they wait for
 * has reached the expected state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Water;
using Prism.Unity;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Result graphs, asset maps and scenario comparison.</summary>
[Collection("AssetModule")]
public class GraphMapCompareTests
{
    /// <summary>
    /// A run's output file in the engine's binary layout, with one pipe (network index 1) between
    /// two junctions, reported hourly from 0; the pipe's flow in each period is given, its velocity
    /// is half the flow, the heads of J1 and J2 are 50 and 40 less the period.
    /// </summary>
    internal static void WriteRunOutput(string file, params float[] flows)
    {
        // These counts fix every offset below and must match the model that OpenRunModel builds:
        // two junctions and one link.
        const int junctions = 2, links = 1;
        // Byte offset where the per-period results begin: 884 + 64 + 32 + 12 + 8 + 8 + 4 = 1012.
        long results = 884 + 32 * junctions + 32 * links + 12 * links + 4 * junctions + 8 * links + 4;
        // Each reporting period takes 16 bytes per junction and 32 per link: 32 + 32 = 64 bytes.
        long period = 16 * junctions + 32 * links;
        // With three flows the file is 1012 + 3 * 64 + 28 = 1232 bytes, and every byte not written
        // below stays zero.
        var bytes = new byte[results + period * flows.Length + 28];
        // A MemoryStream over a fixed array cannot grow, so a write past its end throws instead of
        // lengthening the file.
        using var writer = new BinaryWriter(new MemoryStream(bytes));
        // Writes the header's seven ints from offset 0, among them the junction and link counts.
        foreach (int value in new[] { 516114521, 20012, junctions, 0, links, 0, 0 }) writer.Write(value);
        writer.Seek(48, SeekOrigin.Begin);
        // For three flows this writes 0, 3600 and 7200, which gives the hourly periods from 0 that
        // the graphs turn into hours 0, 1 and 2.
        foreach (int value in new[] { 0, 3600, 3600 * (flows.Length - 1) }) writer.Write(value);
        for (int i = 0; i < flows.Length; i++)
        {
            // Moves 4 * junctions = 8 bytes into period i; for i = 1 that is 1012 + 64 + 8 = 1084.
            writer.Seek((int)(results + period * i + 4 * junctions), SeekOrigin.Begin);
            // J1's head is 50 in every period, and J2's is 40, 39 and 38 over the three periods.
            writer.Write(50f);
            writer.Write(40f - i);
            // The link's values start 16 * junctions = 32 bytes into the period: first the flow,
            // then the velocity at half of it.
            writer.Seek((int)(results + period * i + 16 * junctions), SeekOrigin.Begin);
            writer.Write(flows[i]);
            writer.Write(flows[i] / 2);
        }
        // Writes the whole array at once, trailing zeros included.
        File.WriteAllBytes(file, bytes);
    }

    /// <summary>The twin: pipe P1 from J1 to J2, run for three hours, flowing 1.5, 2.5 and 4.</summary>
    internal static void OpenRunModel(AssetService service)
    {
        // Reuses the ModelService singleton if one exists; the next lines read the new instance
        // back through GetInstance.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new WaterModelInfo { WKid = 3857 };
        // The 3600-second report step agrees with the step written into the output file.
        model.OptionTime.SetReportTimeStep(3600);
        model.Junctions.Add(new Junction { AssetId = "J1", NetworkIndex = 1, X = 0, Y = 0 });
        model.Junctions.Add(new Junction { AssetId = "J2", NetworkIndex = 2, X = 100, Y = 0 });
        // NetworkIndex 1 ties P1 to the file's only link, and the 100 length agrees with the 100
        // distance the profile test expects.
        model.Pipes.Add(new Pipe { AssetId = "P1", NetworkIndex = 1, FromNodeId = "J1", ToNodeId = "J2", Length = 100 });
        ModelService.GetInstance().ModelInfo = model;
        // Writes the file where the forms look for the Base scenario's results, giving three
        // periods with flows 1.5, 2.5 and 4.
        WriteRunOutput(service.GetModelOutputPath("Base", ""), 1.5f, 2.5f, 4f);
    }

    /// <summary>A started module with a project of the category over a fresh data folder.</summary>
    internal static AssetService OpenProject(AssetCategory category)
    {
        TestBootstrapper.Start();
        // The GUID gives every call an empty folder of its own, so results left by another test
        // are never read.
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-graph-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var service = AssetService.GetInstance();
        // Clearing AssetRegInfo in each test's finally block undoes this setting for the next test
        // in the collection.
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = folder, AssetCategory = category };
        return service;
    }

    [Fact]
    public void ASavedPipeGraphPlotsThePipesFlowFromTheRunsOutput()
    {
        var service = OpenProject(AssetCategory.Water);
        try
        {
            OpenRunModel(service);
            using var form = new frmAssetGraph();

            // The saved graph, as the data pane opens it.
            Assert.True(form.Init(new GraphInfo { GraphType = GraphType.Time, AssetType = (int)WaterAssetType.Pipe, AssetId = "P1", Parameter = "Flow" }));

            // Plotted reads the chart's first series, which Init has just bound.
            var points = Plotted(form);
            // The hours 0, 1 and 2 come from the start time of 0 and the 3600-second step in the
            // output.
            Assert.Equal(new[] { 0d, 1d, 2d }, points.Select(p => p.X));
            Assert.Equal(new[] { 1.5d, 2.5d, 4d }, points.Select(p => p.Y));
        }
        finally
        {
            // Both singletons are cleared even when an assertion fails, because later tests in the
            // collection reuse them.
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void AGraphThatRefusedAnInactivePipeStillRedrawsWhenOtherAssetsAreTicked()
    {
        var service = OpenProject(AssetCategory.Water);
        try
        {
            OpenRunModel(service);
            using var form = new frmAssetGraph();
            Assert.True(form.Init(new GraphInfo { GraphType = GraphType.Time, AssetType = (int)WaterAssetType.Pipe, AssetId = "P1", Parameter = "Flow" }));
            // Init returns false for an inactive pipe, yet the form still holds P1's graph.
            Assert.False(form.Init(new Pipe { AssetId = "P2", Active = false }));
            var chart = form.Controls.Find("chart", true).OfType<DevExpress.XtraCharts.ChartControl>().Single();
            // The series object as first drawn, kept so a redraw can be detected by reference.
            var drawn = chart.Series[0];

            // Setting Checked from code raises CheckedChanged, as a user's tick would.
            form.Controls.Find("chkOtherAsset", true).OfType<CheckBox>().Single().Checked = true;

            // A different series object shows that the form redrew, even after the refused Init.
            Assert.NotSame(drawn, chart.Series[0]);
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void TheFrequencyAndScatterGraphsRefuseJunctionsWhoseResultsAreNotLoadedYet()
    {
        var service = OpenProject(AssetCategory.Water);
        try
        {
            OpenRunModel(service);
            // As the twin editor's grid hands them over before a run is read.
            var junctions = new List<Junction> { new Junction { AssetId = "J1", Output = new List<Dictionary<string, float>>() } };
            using var frequency = new frmAssetGraphFrequency();
            using var scatter = new frmAssetGraphScatter();

            // A junction whose Output list is empty has no results, so both forms return false
            // instead of drawing.
            Assert.False(frequency.Init(junctions, false, true));
            Assert.False(scatter.Init(junctions, true));
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    /// <summary>The points of a graph form's first series.</summary>
    internal static List<TSPoint> Plotted(Form form) =>
        ((IEnumerable<TSPoint>)form.Controls.Find("chart", true).OfType<DevExpress.XtraCharts.ChartControl>().Single().Series[0].DataSource).ToList();

    [Fact]
    public async Task ASavedMultipleGraphPlotsEachListedPipesFlow()
    {
        var service = OpenProject(AssetCategory.Water);
        try
        {
            OpenRunModel(service);
            using var form = new frmAssetGraphMultiple();
            // AssetList replaces AssetId for a multiple graph; one listed pipe gives one series,
            // read by Plotted.
            Assert.True(await form.InitAsync(new GraphInfo { GraphType = GraphType.Multiple, AssetType = (int)WaterAssetType.Pipe, AssetList = new List<string> { "P1" }, Parameter = "Flow" }));

            var points = Plotted(form);
            Assert.Equal(new[] { 0d, 1d, 2d }, points.Select(p => p.X));
            Assert.Equal(new[] { 1.5d, 2.5d, 4d }, points.Select(p => p.Y));
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public async Task ASavedProfileGraphPlotsTheHeadAlongThePath()
    {
        var service = OpenProject(AssetCategory.Water);
        try
        {
            OpenRunModel(service);
            using var form = new frmAssetGraphProfile();
            Assert.True(await form.InitAsync(new GraphInfo { GraphType = GraphType.TimeProfile, AssetList = new List<string> { "J1", "P1", "J2" }, Parameter = "Head" }));
            // The workspace moves the graph to the second hour.
            ((IGraphWorkspaceTimeStepAware)form).SetWorkspaceTimeStep(1);

            // Head is drawn over the elevation series.
            var chart = form.Controls.Find("chart", true).OfType<DevExpress.XtraCharts.ChartControl>().Single();
            // Series 0 holds the elevation, so the head is read from series 1.
            var points = ((IEnumerable<AssetProfileData>)chart.Series[1].DataSource).ToList();
            Assert.Equal(new[] { 0d, 100d }, points.Select(p => p.Distance));
            // At step 1, J1's head is 50 and J2's is 40 - 1 = 39, at distances 0 and 100 along P1.
            Assert.Equal(new[] { 50f, 39f }, points.Select(p => p.ProfileValue));
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public async Task AProfileGraphSwitchedToAnAutomaticGridIsSavedWithoutItsOldInterval()
    {
        var service = OpenProject(AssetCategory.Water);
        try
        {
            OpenRunModel(service);
            using var form = new frmAssetGraphProfile();
            // The saved options start with a fixed Y grid interval of 5.
            Assert.True(await form.InitAsync(new GraphInfo { GraphType = GraphType.TimeProfile, AssetList = new List<string> { "J1", "P1", "J2" }, Parameter = "Head",
                Options = new GraphOptionInfo { Interval = 5 } }));
            // The user turns the Y axis grid back to automatic in the chart.
            var chart = form.Controls.Find("chart", true).OfType<DevExpress.XtraCharts.ChartControl>().Single();
            ((DevExpress.XtraCharts.XYDiagram)chart.Diagram).AxisY.NumericScaleOptions.AutoGrid = true;

            // After AutoGrid is set, the captured graph info carries 0 in place of the old
            // interval of 5.
            Assert.Equal(0, form.CaptureWorkspaceGraphInfo().Options.Interval);
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void ASavedScatterGraphPlotsThePipesVelocityAgainstItsFlow()
    {
        var service = OpenProject(AssetCategory.Water);
        try
        {
            OpenRunModel(service);
            using var form = new frmAssetScatterGraph();
            Assert.True(form.Init(new GraphInfo { GraphType = GraphType.Scatter, AssetType = (int)WaterAssetType.Pipe, AssetId = "P1", Parameter = "Flow", CompareParameter = "Velocity" }));

            var points = Plotted(form);
            Assert.Equal(new[] { 1.5d, 2.5d, 4d }, points.Select(p => p.X));
            // The velocity is half of each flow: 1.5, 2.5 and 4 give 0.75, 1.25 and 2.
            Assert.Equal(new[] { 0.75d, 1.25d, 2d }, points.Select(p => p.Y));
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public async Task TheRiskMapColoursEachPipeByItsRiskLevel()
    {
        using var project = new RiskProject();
        // Points ProjectService at a project file inside the temporary project's folder, where the
        // risk data is saved.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        Assert.True(project.Service.SaveRiskInfoToDB(new RiskInfo
        {
            Name = "Base",
            RiskResults = new List<RiskResult>
            {
                new RiskResult { AssetId = "P1", RiskLevel = RiskLevel.High, RiskScore = 70 },
                new RiskResult { AssetId = "P2", RiskLevel = RiskLevel.Low, RiskScore = 20 },
                new RiskResult { AssetId = "P3", RiskLevel = RiskLevel.Medium, RiskScore = 40 }
            }
        }));

        // Builds the map display of the saved risk results, classed on their RiskLevel field.
        await AssetModule.CreateAssetMapDisplay(new AssetMapDisplayInfo { DataType = AssetDataType.Risk, Field = "RiskLevel" });

        // Single throws when the group or the layer is missing or duplicated, so this also checks
        // that exactly one of each was built.
        var layer = MapView.Active.Map.FindLayers("Asset Display", true).OfType<GroupLayer>().Single()
            .FindLayers("PipeRisk", true).OfType<FeatureLayer>().Single();
        // ArcGIS Pro requires layer and renderer calls to run on its main CIM thread, which
        // QueuedTask.Run provides.
        var renderer = Assert.IsType<CIMUniqueValueRenderer>(await QueuedTask.Run(() => layer.GetRenderer()));
        Assert.Equal(new[] { "RiskLevel" }, renderer.Fields);
        // The renderer lists all five classes, even though the results use only three of the
        // levels.
        Assert.Equal(new[] { "Negligible", "Low", "Medium", "High", "Extreme" }, renderer.Groups[0].Classes.Select(c => c.Label));
        // Each pipe's feature carries the level the renderer colours it by.
        var levels = await QueuedTask.Run(() =>
        {
            var found = new Dictionary<string, int>();
            // Reads every feature's AssetId and RiskLevel to check that each pipe carries its
            // saved level.
            using var cursor = layer.GetFeatureClass().Search();
            while (cursor.MoveNext()) found[cursor.Current["AssetId"].ToString()] = Convert.ToInt32(cursor.Current["RiskLevel"]);
            return found;
        });
        // The field stores the enum's integer value, so the expected levels are cast to int for
        // the comparison.
        Assert.Equal((int)RiskLevel.High, levels["P1"]);
        Assert.Equal((int)RiskLevel.Low, levels["P2"]);
        Assert.Equal((int)RiskLevel.Medium, levels["P3"]);
    }

    [Fact]
    public async Task TheTwinDisplayColoursThePipesByTheFlowsOfTheRun()
    {
        using var project = new RiskProject();
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        OpenRunModel(project.Service);
        // No message loop runs here, so awaits must not resume through a form's thread.
        bool bAutoInstall = WindowsFormsSynchronizationContext.AutoInstall;
        WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            // A saved map of every time step, as the data pane opens it.
            Assert.True(await MapDisplayUtl.CreateDigitalTwinMapDisplay(new MapDisplayInfo { LinkField = "Flow", ShowCurrentTimeStepOnly = false }));

            // The pipe output layer is looked up inside the "Twin Display" group by its fixed
            // name.
            var layer = MapView.Active.Map.FindLayers("Twin Display", true).OfType<GroupLayer>().Single()
                .FindLayers("wPressurizedMain Output", true).OfType<FeatureLayer>().Single();
            var renderer = Assert.IsType<CIMClassBreaksRenderer>(await QueuedTask.Run(() => layer.GetRenderer()));
            Assert.Equal("Flow", renderer.Field);
            var flows = await QueuedTask.Run(() =>
            {
                var found = new List<double>();
                using var cursor = layer.GetFeatureClass().Search();
                while (cursor.MoveNext()) found.Add(Convert.ToDouble(cursor.Current["Flow"]));
                return found;
            });
            // The values are sorted first because the order in which the cursor returns features
            // is not fixed.
            Assert.Equal(new[] { 1.5, 2.5, 4 }, flows.OrderBy(f => f));
        }
        finally
        {
            // AutoInstall is a process-wide setting, so it is restored before the next test runs.
            WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall;
            ModelService.GetInstance().ModelInfo = null;
        }
    }

    [Fact]
    public async Task TheTwinDisplayWritesNoFlowForAPipeAddedAfterTheRun()
    {
        using var project = new RiskProject();
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        OpenRunModel(project.Service);
        // P2 is added after the output was written and sets no NetworkIndex, so the file holds
        // nothing for it.
        ModelService.GetInstance().ModelInfo.Pipes.Add(new Pipe { AssetId = "P2", FromNodeId = "J2", ToNodeId = "J1", Length = 100 });
        bool bAutoInstall = WindowsFormsSynchronizationContext.AutoInstall;
        WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            Assert.True(await MapDisplayUtl.CreateDigitalTwinMapDisplay(new MapDisplayInfo { LinkField = "Flow", ShowCurrentTimeStepOnly = false }));

            var layer = MapView.Active.Map.FindLayers("Twin Display", true).OfType<GroupLayer>().Single()
                .FindLayers("wPressurizedMain Output", true).OfType<FeatureLayer>().Single();
            var flows = await QueuedTask.Run(() =>
            {
                var found = new Dictionary<string, List<double>>();
                using var cursor = layer.GetFeatureClass().Search();
                while (cursor.MoveNext())
                {
                    string sId = Convert.ToString(cursor.Current["AssetID"]);
                    if (!found.ContainsKey(sId)) found[sId] = new List<double>();
                    found[sId].Add(Convert.ToDouble(cursor.Current["Flow"]));
                }
                return found;
            });
            // P2 gets exactly one feature, and its Flow is 0, whereas P1 gets one feature per
            // period.
            Assert.Equal(new[] { 0d }, flows["P2"]);
        }
        finally
        {
            WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall;
            ModelService.GetInstance().ModelInfo = null;
        }
    }

    [Fact]
    public async Task ASavedSymbologyStylesThePipeLayerOfANewMap()
    {
        using var project = new RiskProject();
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        OpenRunModel(project.Service);
        bool bAutoInstall = WindowsFormsSynchronizationContext.AutoInstall;
        WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            // Builds the twin display once, so that a pipe layer exists to restyle.
            Assert.True(await MapDisplayUtl.CreateDigitalTwinMapDisplay(new MapDisplayInfo { LinkField = "Flow" }));
            // A local function, because the layer is removed and rebuilt further down and each use
            // must find the current one.
            FeatureLayer Pipes() => MapView.Active.Map.FindLayers("wPressurizedMain Output", true).OfType<FeatureLayer>().Single();
            // The user restyles the pipes with one symbol, selects the layer and saves its look as "Plain".
            await QueuedTask.Run(() => Pipes().SetRenderer(new CIMSimpleRenderer { Label = "Plain pipes" }));
            // The layer is selected before saving, because the save acts on the selection.
            MapView.Active.SelectLayers(new[] { Pipes() });
            // The callback returns false while the symbology dialog has not yet appeared, then
            // names the symbology and confirms it.
            AssetFormTests.Drive(MapDisplayUtl.SaveSymbology, forms =>
            {
                var form = forms.OfType<frmCreateSymbology>().SingleOrDefault();
                if (form == null) return false;
                form.Controls.Find("cmbName", true).Single().Text = "Plain";
                form.Controls.Find("okButton", true).OfType<Button>().Single().PerformClick();
                return true;
            });
            // The file the save is expected to write into the project's saved link symbology
            // folder.
            string lyrx = Path.Combine(project.Service.GetSavedSymbologyPath(SymbologyType.LinkSymbol), "Plain.lyrx");
            // The save completes after the dialog closes, so this polls for up to 400 * 50 ms = 20
            // seconds before going on.
            for (int i = 0; i < 400 && !File.Exists(lyrx); i++) await Task.Delay(50);

            // A new map naming the symbology builds the pipe layer afresh in that look.
            await QueuedTask.Run(() => MapView.Active.Map.RemoveLayer(Pipes()));
            // LinkSymbology names the saved "Plain" look, which the rebuilt pipe layer must take.
            Assert.True(await MapDisplayUtl.CreateDigitalTwinMapDisplay(new MapDisplayInfo { LinkField = "Flow", LinkSymbology = "Plain" }));

            var renderer = Assert.IsType<CIMSimpleRenderer>(await QueuedTask.Run(() => Pipes().GetRenderer()));
            // The label set before saving survives the .lyrx round trip, which shows that the
            // saved renderer was applied.
            Assert.Equal("Plain pipes", renderer.Label);
        }
        finally
        {
            WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall;
            ModelService.GetInstance().ModelInfo = null;
        }
    }

    /// <summary>
    /// A SWMM run's output in the engine's binary layout: nodes J1 and J2, conduit C1 whose flow in
    /// each hourly period is given; every other value, the system's included, is 0.
    /// </summary>
    internal static void WriteSewerOutput(string file, params float[] flows) => WriteSewerOutput(file, new string[0], flows);

    /// <summary>The same output with the given pollutants, each 0 throughout.</summary>
    internal static void WriteSewerOutput(string file, string[] pollutants, params float[] flows)
    {
        int p = pollutants.Length;
        using var writer = new BinaryWriter(File.Create(file));
        // The header's seven ints from offset 0; the last one is the pollutant count p.
        foreach (int value in new[] { 516114522, 51000, 0, 0, 2, 1, p }) writer.Write(value);
        // The ids section's offset is recorded for the trailer that closes the file.
        int ids = (int)writer.BaseStream.Position;
        // Each id is written as an int length followed by its ASCII bytes: the nodes, then the
        // conduit, then any pollutants.
        foreach (string id in new[] { "J1", "J2", "C1" }.Concat(pollutants)) { writer.Write(id.Length); writer.Write(System.Text.Encoding.ASCII.GetBytes(id)); }
        foreach (string id in pollutants) writer.Write(0);
        // Offset of the properties section, also recorded for the trailer.
        int properties = (int)writer.BaseStream.Position;
        foreach (int value in new[] { 0, 0, 0 }) writer.Write(value);
        // Four groups, each a count followed by the ints 0 to count - 1; the counts 0, 6 + p, 5 +
        // p and 15 also size each period below.
        foreach (int count in new[] { 0, 6 + p, 5 + p, 15 })
        {
            writer.Write(count);
            for (int i = 0; i < count; i++) writer.Write(i);
        }
        // Then a double, followed by the 3600-second report step that makes the periods hourly.
        writer.Write(45444.0);
        writer.Write(3600);
        // The results start here, and the trailer records this offset.
        int results = (int)writer.BaseStream.Position;
        // Each period is a double time followed by floats: 12 + 2p for two nodes of 6 + p values,
        // then the conduit's flow as the first of its 5 + p values, then 4 + p more, then 15
        // system values. With p = 0 that is 8 + 4 * 32 = 136 bytes.
        foreach (float flow in flows)
        {
            writer.Write(0.0);
            for (int i = 0; i < 12 + 2 * p; i++) writer.Write(0f);
            writer.Write(flow);
            for (int i = 0; i < 4 + p + 15; i++) writer.Write(0f);
        }
        // A 24-byte trailer of six ints, with the results offset third, which places it 16 bytes
        // from the end.
        foreach (int value in new[] { ids, properties, results, flows.Length, 0, 516114522 }) writer.Write(value);
    }

    /// <summary>The sewer twin: conduit C1 from J1 to J2, run for three hours, flowing 0.5, 1.5 and 3.</summary>
    private static void OpenSewerRunModel(AssetService service)
    {
        // Changes the category of the AssetRegInfo already set up by OpenProject; it must not be
        // null here.
        service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new Core.SWMM.SWMMModelInfo { WKid = 3857 };
        // Here the network indices count from 0, so C1 is link 0 in the sewer output.
        model.Junctions.Add(new Core.SWMM.Junction { AssetId = "J1", NetworkIndex = 0, X = 0, Y = 0 });
        model.Junctions.Add(new Core.SWMM.Junction { AssetId = "J2", NetworkIndex = 1, X = 100, Y = 0 });
        model.Conduits.Add(new Core.SWMM.Conduit { AssetId = "C1", NetworkIndex = 0, FromNodeId = "J1", ToNodeId = "J2", Length = 100 });
        ModelService.GetInstance().SWMMModelInfo = model;
        // Flows of 0.5, 1.5 and 3 give three hourly periods.
        WriteSewerOutput(service.GetModelOutputPath("Base", ""), 0.5f, 1.5f, 3f);
    }

    [Fact]
    public void ASavedSewerGraphPlotsTheConduitsFlowFromTheRunsOutput()
    {
        var service = OpenProject(AssetCategory.Sewer);
        try
        {
            OpenSewerRunModel(service);
            using var form = new SWMM.frmAssetSWMMGraph();
            Assert.True(form.Init(new GraphInfo { GraphType = GraphType.Time, AssetType = (int)SewerAssetType.Conduit, AssetId = "C1", Parameter = "Flow" }));

            // SWMM reports each period at its end.
            var points = Plotted(form);
            // With the first period ending after hour 1, the three periods plot at hours 1, 2 and
            // 3.
            Assert.Equal(new[] { 1d, 2d, 3d }, points.Select(p => p.X));
            Assert.Equal(new[] { 0.5d, 1.5d, 3d }, points.Select(p => p.Y));
        }
        finally
        {
            ModelService.GetInstance().SWMMModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void ASewerScatterGraphKeepsItsFlowAxisNumericUnderAClockTimeLabel()
    {
        var service = OpenProject(AssetCategory.Sewer);
        try
        {
            OpenSewerRunModel(service);
            using var form = new SWMM.frmAssetSWMMScatterGraph();
            Assert.True(form.Init(new GraphInfo { GraphType = GraphType.Scatter, AssetType = (int)SewerAssetType.Conduit, AssetId = "C1", Parameter = "Flow",
                CompareParameter = "Velocity", Options = new GraphOptionInfo { TimeLabel = TimeLabelOption.Clock } }));
            // A Clock time label option must still leave the flow axis with numbers.
            var chart = form.Controls.Find("chart", true).OfType<DevExpress.XtraCharts.ChartControl>().Single();
            // The labels of the flow axis as drawn, after the form's own handler.
            var labels = new List<string>();
            // This handler is added after the form's own, so it sees each X axis label's final
            // text.
            chart.CustomDrawAxisLabel += (s, e) => { if (e.Item.Axis is DevExpress.XtraCharts.AxisX) labels.Add(e.Item.Text); };

            // Rendering to an image draws the chart without showing the form, which raises
            // CustomDrawAxisLabel.
            chart.ExportToImage(new MemoryStream(), System.Drawing.Imaging.ImageFormat.Png);

            Assert.NotEmpty(labels);
            // double.Parse throws on any label that is not a number in the current culture, which
            // fails the assertion.
            Assert.All(labels, text => double.Parse(text, System.Globalization.CultureInfo.CurrentCulture));
        }
        finally
        {
            ModelService.GetInstance().SWMMModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void ASewerScatterGraphPlotsASystemCompareParameterFromTheSystemOutput()
    {
        var service = OpenProject(AssetCategory.Sewer);
        try
        {
            OpenSewerRunModel(service);
            // The system's outflow (the 12th system value, after each period's time, node and link
            // values) is 1, 3 and 6.
            string file = service.GetModelOutputPath("Base", "");
            byte[] bytes = File.ReadAllBytes(file);
            // Reads the results offset from the trailer, 16 bytes before the end of the file.
            int results = BitConverter.ToInt32(bytes, bytes.Length - 16);
            // Period i begins at results + 136 * i; skipping the 8-byte time and 12 node, 5
            // conduit and 11 system floats reaches the 12th system value. For i = 1 that is
            // results + 136 + 8 + 112.
            for (int i = 0; i < 3; i++) BitConverter.GetBytes(new[] { 1f, 3f, 6f }[i]).CopyTo(bytes, results + 136 * i + 8 + 4 * (12 + 5 + 11));
            File.WriteAllBytes(file, bytes);
            using var form = new SWMM.frmAssetSWMMScatterGraph();
            // A compare parameter named with the "System - " prefix is read from the system values
            // instead of the conduit's.
            Assert.True(form.Init(new GraphInfo { GraphType = GraphType.Scatter, AssetType = (int)SewerAssetType.Conduit, AssetId = "C1", Parameter = "Flow", CompareParameter = "System - Outflow" }));

            var points = Plotted(form);
            Assert.Equal(new[] { 0.5d, 1.5d, 3d }, points.Select(p => p.X));
            Assert.Equal(new[] { 1d, 3d, 6d }, points.Select(p => p.Y));
        }
        finally
        {
            ModelService.GetInstance().SWMMModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void ASewerScatterGraphsAllParameterReportShowsTheFirstTwentyOfMoreParameters()
    {
        var service = OpenProject(AssetCategory.Sewer);
        try
        {
            OpenSewerRunModel(service);
            // The conduit's six values, then 16 pollutants: 22 parameters, of which the report holds 20.
            WriteSewerOutput(service.GetModelOutputPath("Base", ""), Enumerable.Range(1, 16).Select(i => "Q" + i).ToArray(), 0.5f, 1.5f, 3f);
            using var form = new SWMM.frmAssetSWMMScatterGraph();
            Assert.True(form.Init(new GraphInfo { GraphType = GraphType.Scatter, AssetType = (int)SewerAssetType.Conduit, AssetId = "C1", Parameter = "Flow", CompareParameter = "Velocity" }));
            // The report menu hangs off the "btnReport" drop-down on the form's second tool strip.
            var report = (ToolStripDropDownItem)form.Controls.Find("toolStrip2", true).OfType<ToolStrip>().Single().Items["btnReport"];

            AssetFormTests.Drive(() => report.DropDownItems["mnuAllParameterReport"].PerformClick(), forms =>
            {
                var dialog = forms.OfType<Report.frmGraphDataReport>().SingleOrDefault();
                if (dialog == null) return false;
                var view = dialog.Controls.Find("gridControl1", true).OfType<DevExpress.XtraGrid.GridControl>().Single().MainView as DevExpress.XtraGrid.Views.Grid.GridView;
                // 21 visible columns are the report's 20 parameters plus one more column.
                Assert.Equal(21, view.Columns.Cast<DevExpress.XtraGrid.Columns.GridColumn>().Count(c => c.Visible));
                // Column 20 being Q14 puts the first column before the parameters, the conduit's
                // six values in columns 1 to 6, and Q1 to Q14 in columns 7 to 20.
                Assert.StartsWith("Q14", view.Columns[20].Caption);
                // Closing through BeginInvoke lets the dialog close after this callback has
                // returned.
                dialog.BeginInvoke(new Action(dialog.Close));
                return true;
            });
        }
        finally
        {
            ModelService.GetInstance().SWMMModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public async Task TheSewerTwinDisplayColoursTheConduitsByTheFlowsOfTheRun()
    {
        using var project = new RiskProject();
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        OpenSewerRunModel(project.Service);
        bool bAutoInstall = WindowsFormsSynchronizationContext.AutoInstall;
        WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            Assert.True(await MapDisplayUtl.CreateDigitalTwinMapDisplay(new MapDisplayInfo { LinkField = "Flow", ShowCurrentTimeStepOnly = false }));

            string sLayer = project.Service.AssetRegInfo.LayerMappingInfo((int)SewerAssetType.Conduit).LayerName + " Output";
            var layer = MapView.Active.Map.FindLayers("Twin Display", true).OfType<GroupLayer>().Single()
                .FindLayers(sLayer, true).OfType<FeatureLayer>().Single();
            var renderer = Assert.IsType<CIMClassBreaksRenderer>(await QueuedTask.Run(() => layer.GetRenderer()));
            Assert.Equal("Flow", renderer.Field);
            var flows = await QueuedTask.Run(() =>
            {
                var found = new List<double>();
                using var cursor = layer.GetFeatureClass().Search();
                while (cursor.MoveNext()) found.Add(Convert.ToDouble(cursor.Current["Flow"]));
                return found;
            });
            Assert.Equal(new[] { 0.5, 1.5, 3 }, flows.OrderBy(f => f));
        }
        finally
        {
            WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall;
            ModelService.GetInstance().SWMMModelInfo = null;
        }
    }

    [Fact]
    public async Task TheSewerTwinDisplayGivesAConduitWithoutResultsNoFlowOfTheOneBefore()
    {
        using var project = new RiskProject();
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        OpenSewerRunModel(project.Service);
        // C2 is drawn after the run, so the output holds no results for it.
        ModelService.GetInstance().SWMMModelInfo.Conduits.Add(new Core.SWMM.Conduit { AssetId = "C2", FromNodeId = "J2", ToNodeId = "J1", Length = 100 });
        bool bAutoInstall = WindowsFormsSynchronizationContext.AutoInstall;
        WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            Assert.True(await MapDisplayUtl.CreateDigitalTwinMapDisplay(new MapDisplayInfo { LinkField = "Flow", ShowCurrentTimeStepOnly = false }));

            string sLayer = project.Service.AssetRegInfo.LayerMappingInfo((int)SewerAssetType.Conduit).LayerName + " Output";
            var layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().Single();
            var flows = await QueuedTask.Run(() =>
            {
                var found = new List<object>();
                using var cursor = layer.GetFeatureClass().Search();
                while (cursor.MoveNext()) if ((string)cursor.Current["AssetID"] == "C2") found.Add(cursor.Current["Flow"]);
                return found;
            });
            Assert.NotEmpty(flows);
            Assert.All(flows, Assert.Null);
        }
        finally
        {
            WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall;
            ModelService.GetInstance().SWMMModelInfo = null;
        }
    }

    [Fact]
    public void ComparingScenariosIsRefusedWithoutAWaterLicence()
    {
        var bootstrapper = TestBootstrapper.Start();
        var messages = new List<string>();
        // The event aggregator registered in the bootstrapper's container, whose messages the
        // module publishes.
        var events = (Prism.Events.IEventAggregator)bootstrapper.Registry.GetContainer().Resolve(typeof(Prism.Events.IEventAggregator), null);
        // Collects the description of each message published while the command runs.
        events.GetEvent<OnMsgEvent>().Subscribe(m => messages.Add(m.Description));
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetDataPath = Path.GetTempPath(), AssetCategory = AssetCategory.Water };
        try
        {
            // With category Water, the command checks for the water licence before opening
            // anything.
            AssetModule.CompareScenario();

            Assert.Contains("This function requires an AquaTwin Water license.", messages);
            // Refusal means that no comparison form was opened, beyond the message being shown.
            Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmScenarioComparison);
        }
        finally { AssetService.GetInstance().AssetRegInfo = null; }
    }

    [Fact]
    public void TheSewerComparisonsTwinButtonOpensTheEditorOfTheSelectedConduit()
    {
        var service = OpenProject(AssetCategory.Sewer);
        var events = new Prism.Events.EventAggregator();
        var commands = new List<ModelCmdInfo>();
        events.GetEvent<OnModelCmdEvent>().Subscribe(c => commands.Add(c));
        // A new ModelService built on the test's own aggregator, so the command the form raises
        // lands in commands.
        new ModelService(events);
        try
        {
            using var form = new SWMM.frmSWMMScenarioComparison();
            form.Init();
            var tree = form.Controls.Find("tree", true).OfType<TreeView>().Single();
            // Nodes["Conduit"] finds the type node by key; the added child carries only the text
            // C1 and becomes the selection.
            tree.SelectedNode = tree.Nodes["Conduit"].Nodes.Add("C1");

            form.Controls.Find("toolStrip1", true).OfType<ToolStrip>().Single().Items["btnTwinAttribute"].PerformClick();

            // Exactly one command must be raised, and it must open the twin editor for the conduit
            // type.
            Assert.Equal((ModelCmdType.TwinEditor, (int)SewerAssetType.Conduit), (commands.Single().ModelCmdType, commands.Single().AssetType));
        }
        finally { service.AssetRegInfo = null; }
    }

    [Theory]
    [InlineData(true, "Pipe")]
    [InlineData(false, "Conduit")]
    public void ComparingScenariosCountsTheMatchedMissingAndNewItemsOfEveryType(bool water, string link)
    {
        TestBootstrapper.Start();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-compare-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        ProjectService.GetInstance().SetProjectKey(Path.Combine(folder, "Site.aprx"));
        ProjectService.GetInstance().SetProjectPath(folder + "\\Site");
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = folder, AssetCategory = water ? AssetCategory.Water : AssetCategory.Sewer };
        // A minimal Base.inp in the data folder, written before the Child scenario is created from
        // Base.
        File.WriteAllText(Path.Combine(folder, "Base.inp"), "[TITLE]\nBase network\n");
        Assert.True(new ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Child").Success);
        // The base, the active scenario, has links 1 and 2 and a rule; the child has links 2 and 3.
        if (water)
        {
            // A network as a read .inp gives it: every list present.
            WaterModelInfo Network(params string[] pipes) => new WaterModelInfo { Junctions = new() { new Junction { AssetId = "J1" } }, Tanks = new(), Reservoirs = new(), Valves = new(), Pumps = new(), Patterns = new(), Curves = new(), Controls = new(),
                Pipes = pipes.Select(id => new Pipe { AssetId = id }).ToList() };
            // Child is saved with links L2 and L3, while the active model below has L1 and L2.
            Assert.True(service.SaveScenarioData(service.GetScenarioInfo("Child"), Network("L2", "L3")));
            ModelService.GetInstance().ModelInfo = Network("L1", "L2");
            // Only the base has a rule, so the comparison with Child shows it as missing.
            ModelService.GetInstance().ModelInfo.RuleBasedControls = "RULE R1";
        }
        else
        {
            Assert.True(service.SaveScenarioData(service.GetScenarioInfo("Child"), new Core.SWMM.SWMMModelInfo { Conduits = new() { new Core.SWMM.Conduit { AssetId = "L2" }, new Core.SWMM.Conduit { AssetId = "L3" } } }));
            ModelService.GetInstance().SWMMModelInfo = new Core.SWMM.SWMMModelInfo { Conduits = new() { new Core.SWMM.Conduit { AssetId = "L1" }, new Core.SWMM.Conduit { AssetId = "L2" } }, RuleBasedControls = "RULE R1" };
        }
        // Declared outside the lambdas so that the later Drive callbacks can reach the form the
        // first one opened.
        Form form = null;
        try
        {
            AssetFormTests.Drive(() =>
            {
                form = water ? new frmScenarioComparison() : new SWMM.frmSWMMScenarioComparison();
                Assert.True(water ? ((frmScenarioComparison)form).Init() : ((SWMM.frmSWMMScenarioComparison)form).Init());
                // ShowDialog blocks this first action until the form is closed; the callbacks
                // below work on the form while it is open.
                form.ShowDialog();
            }, forms =>
            {
                // Returns false until the modal dialog is on screen.
                if (!form.Visible) return false;
                var tree = form.Controls.Find("tree", true).OfType<TreeView>().Single();
                // One node a type, Junction to Demand (water) or to the run options (sewer).
                Assert.Equal(water ? 12 : 25, tree.Nodes.Count);
                var compare = (ToolStripDropDownItem)form.Controls.Find("toolStrip1", true).OfType<ToolStrip>().Single().Items["btnCompareWith"];
                // The click is posted to the dialog's message loop, so it runs after this callback
                // has returned.
                form.BeginInvoke(new Action(compare.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Child").PerformClick));
                return true;
            }, forms =>
            {
                var tree = form.Controls.Find("tree", true).OfType<TreeView>().Single();
                // The title ending with " with Child" marks the point where the comparison has
                // finished.
                if (!form.Text.EndsWith(" with Child")) return false;
                // L2 is in both scenarios, L1 only in the base and L3 only in Child, which gives
                // one of each.
                Assert.Equal(new[] { "Matched (1)", "Missing (1)", "New (1)" }, tree.Nodes[link].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(new[] { "Matched (0)", "Missing (1)", "New (0)" }, tree.Nodes["Rule"].Nodes.Cast<TreeNode>().Select(n => n.Text));
                // The run options are compared by section.
                Assert.Contains(tree.Nodes["Run"].Nodes.Cast<TreeNode>(), n => n.Text.StartsWith("Matched - "));
                // The matched link is listed with both scenarios' values.
                tree.SelectedNode = tree.Nodes[link].Nodes[0];
                var grid = form.Controls.Find("gridReport", true).OfType<DevExpress.XtraGrid.GridControl>().Single();
                // The matched node lists one row: L2, with the values from both scenarios.
                Assert.Single(((System.Collections.IEnumerable)grid.DataSource).Cast<object>());
                // Closing the form ends ShowDialog, which lets Drive return.
                form.BeginInvoke(new Action(form.Close));
                return true;
            });
        }
        finally
        {
            // Both models are cleared because the theory sets one or the other, depending on the
            // case.
            ModelService.GetInstance().ModelInfo = null;
            ModelService.GetInstance().SWMMModelInfo = null;
            service.AssetRegInfo = null;
            // A file that is still locked leaves the folder in place instead of failing the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
