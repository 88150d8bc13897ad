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
    /// two junctions, reported hourly from 0; the pipe's flow in each period is given.
    /// </summary>
    private static void WriteRunOutput(string file, params float[] flows)
    {
        const int junctions = 2, links = 1;
        long results = 884 + 32 * junctions + 32 * links + 12 * links + 4 * junctions + 8 * links + 4;
        long period = 16 * junctions + 32 * links;
        var bytes = new byte[results + period * flows.Length + 28];
        using var writer = new BinaryWriter(new MemoryStream(bytes));
        foreach (int value in new[] { 516114521, 20012, junctions, 0, links, 0, 0 }) writer.Write(value);
        writer.Seek(48, SeekOrigin.Begin);
        foreach (int value in new[] { 0, 3600, 3600 * (flows.Length - 1) }) writer.Write(value);
        for (int i = 0; i < flows.Length; i++)
        {
            writer.Seek((int)(results + period * i + 16 * junctions), SeekOrigin.Begin);
            writer.Write(flows[i]);
        }
        File.WriteAllBytes(file, bytes);
    }

    /// <summary>The twin: pipe P1 from J1 to J2, run for three hours, flowing 1.5, 2.5 and 4.</summary>
    private static void OpenRunModel(AssetService service)
    {
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new WaterModelInfo { WKid = 3857 };
        model.OptionTime.SetReportTimeStep(3600);
        model.Junctions.Add(new Junction { AssetId = "J1", NetworkIndex = 1, X = 0, Y = 0 });
        model.Junctions.Add(new Junction { AssetId = "J2", NetworkIndex = 2, X = 100, Y = 0 });
        model.Pipes.Add(new Pipe { AssetId = "P1", NetworkIndex = 1, FromNodeId = "J1", ToNodeId = "J2", Length = 100 });
        ModelService.GetInstance().ModelInfo = model;
        WriteRunOutput(service.GetModelOutputPath("Base", ""), 1.5f, 2.5f, 4f);
    }

    [Fact]
    public void ASavedPipeGraphPlotsThePipesFlowFromTheRunsOutput()
    {
        TestBootstrapper.Start();
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-graph-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = folder, AssetCategory = AssetCategory.Water };
        try
        {
            OpenRunModel(service);
            using var form = new frmAssetGraph();

            // The saved graph, as the data pane opens it.
            Assert.True(form.Init(new GraphInfo { GraphType = GraphType.Time, AssetType = (int)WaterAssetType.Pipe, AssetId = "P1", Parameter = "Flow" }));

            var chart = (DevExpress.XtraCharts.ChartControl)form.Controls.Find("chart", true).Single();
            var points = ((IEnumerable<TSPoint>)chart.Series[0].DataSource).ToList();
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
    public async Task TheRiskMapColoursEachPipeByItsRiskLevel()
    {
        using var project = new RiskProject();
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

        await AssetModule.CreateAssetMapDisplay(new AssetMapDisplayInfo { DataType = AssetDataType.Risk, Field = "RiskLevel" });

        var layer = MapView.Active.Map.FindLayers("Asset Display", true).OfType<GroupLayer>().Single()
            .FindLayers("PipeRisk", true).OfType<FeatureLayer>().Single();
        var renderer = Assert.IsType<CIMUniqueValueRenderer>(await QueuedTask.Run(() => layer.GetRenderer()));
        Assert.Equal(new[] { "RiskLevel" }, renderer.Fields);
        Assert.Equal(new[] { "Negligible", "Low", "Medium", "High", "Extreme" }, renderer.Groups[0].Classes.Select(c => c.Label));
        // Each pipe's feature carries the level the renderer colours it by.
        var levels = await QueuedTask.Run(() =>
        {
            var found = new Dictionary<string, int>();
            using var cursor = layer.GetFeatureClass().Search();
            while (cursor.MoveNext()) found[cursor.Current["AssetId"].ToString()] = Convert.ToInt32(cursor.Current["RiskLevel"]);
            return found;
        });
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
            Assert.Equal(new[] { 1.5, 2.5, 4 }, flows.OrderBy(f => f));
        }
        finally
        {
            WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall;
            ModelService.GetInstance().ModelInfo = null;
        }
    }

    [Fact]
    public void ComparingScenariosIsRefusedWithoutAWaterLicence()
    {
        var bootstrapper = TestBootstrapper.Start();
        var messages = new List<string>();
        var events = (Prism.Events.IEventAggregator)bootstrapper.Registry.GetContainer().Resolve(typeof(Prism.Events.IEventAggregator), null);
        events.GetEvent<OnMsgEvent>().Subscribe(m => messages.Add(m.Description));
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetDataPath = Path.GetTempPath(), AssetCategory = AssetCategory.Water };
        try
        {
            AssetModule.CompareScenario();

            Assert.Contains("This function requires an AquaTwin Water license.", messages);
            Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmScenarioComparison);
        }
        finally { AssetService.GetInstance().AssetRegInfo = null; }
    }
}
