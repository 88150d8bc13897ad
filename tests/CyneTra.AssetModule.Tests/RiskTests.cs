/*
 * Builds a throwaway water project and checks the asset module's analysis runs against it.
 * RiskProject creates a file geodatabase in a unique temporary folder, with three parallel mains
 * and one road, and opens a map pane on them. It then points the shared AssetService's registry at
 * that folder with reference year 2025, and puts the earlier registry back on Dispose. Each test
 * creates its own RiskProject in a using block, so the registry swap is undone even when an
 * assertion fails. The expected scores are traced from the fixture's diameters, install years and
 * geometry through the class breaks each test defines.
 */
using System;
using System.Collections.Generic;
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
using CyneTra.AssetModule.Risk;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.AssetModule.Tests;

/// <summary>
/// A water project of its own: three mains in the active map's "wPressurizedMain" layer (the
/// registry's pipe layer), with the registry's data folder in a temporary folder.
/// P1: 100 mm, laid 1955; P2: 300 mm, laid 1995; P3: 600 mm, laid 2020; each 100 long; reference year 2025.
/// </summary>
public sealed class RiskProject : IDisposable
{
    /// <summary>
    /// The steps depend on each other in order: the project is opened before the map is made, the
    /// schema is built before its datasets are opened, and the layers exist before the pane that
    /// shows their map.
    /// </summary>
    public RiskProject()
    {
        // The modules are started once; each start subscribes their handlers again.
        if (AssetService.GetInstance() == null) TestBootstrapper.Start();
        // A new GUID per instance keeps each test's project and geodatabase apart, so rows written
        // by one test never appear in another.
        Folder = Path.Combine(Path.GetTempPath(), "cynetra-risk-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, "Risk.aprx"), "");
        Project.OpenAsync(Path.Combine(Folder, "Risk.aprx")).Wait();
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(Folder, "water.gdb"))));
        var builder = new SchemaBuilder(gdb);
        builder.Create(new FeatureClassDescription("wPressurizedMain",
            new[] { FieldDescription.CreateStringField("FacilityID", 20), new FieldDescription("Diameter", FieldType.Double), new FieldDescription("InstallYear", FieldType.Integer), FieldDescription.CreateStringField("Material", 20), new FieldDescription("Length", FieldType.Double) },
            new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        // A road that crosses P1 only.
        builder.Create(new FeatureClassDescription("Roads", new[] { FieldDescription.CreateStringField("Name", 20) }, new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        // Build returns false when any description fails, so a schema problem stops here instead
        // of surfacing later as a missing dataset.
        Assert.True(builder.Build());
        var pipes = gdb.OpenDataset<FeatureClass>("wPressurizedMain");
        // The mains lie 100 apart, at y = 0, 100 and 200, which is what lets the road below cross
        // exactly one of them.
        AddPipe(pipes, "P1", 100, 1955, "CI", 0);
        AddPipe(pipes, "P2", 300, 1995, "DI", 100);
        AddPipe(pipes, "P3", 600, 2020, "PVC", 200);
        var roads = gdb.OpenDataset<FeatureClass>("Roads");
        using (var road = roads.CreateRowBuffer())
        {
            road["Name"] = "Main St";
            // A vertical segment at x = 50 spanning y = -10 to 10: it cuts P1 at (50, 0) and stops
            // 90 short of P2 at y = 100.
            road["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(50, -10), MapPointBuilderEx.CreateMapPoint(50, 10) }, SpatialReferences.WebMercator);
            roads.CreateRow(road).Dispose();
        }
        var map = MapFactory.Instance.CreateMap("Network");
        LayerFactory.Instance.CreateFeatureLayer(pipes, map, 0, "wPressurizedMain");
        LayerFactory.Instance.CreateFeatureLayer(roads, map, 1, "Roads");
        // The pane makes this map the active one, where the registry's pipe layer is looked up;
        // Dispose closes it.
        m_pPane = (Pane)FrameworkApplication.Panes.CreateMapPaneAsync(map).Result;

        Service = AssetService.GetInstance();
        // Kept so Dispose can put back whatever registry the shared service instance held before
        // this project replaced it.
        m_pPreviousRegInfo = Service.AssetRegInfo;
        // Ages are the reference year minus the install year: 2025 - 1955 = 70 for P1, 30 for P2
        // and 5 for P3.
        Service.AssetRegInfo = new AssetRegInfo { AssetDataPath = Folder, ReferenceYear = 2025 };
        // Maps the pipe type's install year to the InstallYear field created above, which is where
        // those ages come from.
        Service.AssetRegInfo.LayerMappingInfo(PipeType).InstallYearField = "InstallYear";
    }

    private readonly AssetRegInfo m_pPreviousRegInfo;
    private readonly Pane m_pPane;
    public const int PipeType = (int)WaterAssetType.Pipe;
    public string Folder { get; }
    public AssetService Service { get; }

    private static void AddPipe(FeatureClass pipes, string id, double diameter, int installYear, string material, double y)
    {
        using var buffer = pipes.CreateRowBuffer();
        buffer["FacilityID"] = id;
        buffer["Diameter"] = diameter;
        buffer["InstallYear"] = installYear;
        buffer["Material"] = material;
        buffer["Length"] = 100;
        // Each main runs from x = 0 to 100 at height y, so its geometric length agrees with the
        // stored Length of 100.
        buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(0, y), MapPointBuilderEx.CreateMapPoint(100, y) }, SpatialReferences.WebMercator);
        pipes.CreateRow(buffer).Dispose();
    }

    /// <summary>An attribute LOF/COF item on a field, with class breaks (upper bound, score).</summary>
    public static COFItemInfo AttributeItem(string name, string field, params (double Breaker, float Score)[] classes) => new COFItemInfo
    {
        Name = name,
        COFType = COFType.Attribute,
        FieldName = field,
        Classes = classes.Select(c => new ClassInfo { Breaker = c.Breaker, Score = c.Score, Label = "<=" + c.Breaker }).ToList()
    };

    /// <summary>A rehab decision tree that replaces the pipes larger than 200 and keeps the others.</summary>
    public static RehabInfo LargePipesReplaced(string name) => new RehabInfo
    {
        Name = name,
        RehabProcesses = new List<ProcessInfo>
        {
            new ProcessInfo(PipeType) { ID = "1", Description = "Larger than 200?", TableName = "wPressurizedMain",
                QueryInfo = new QueryInfo(PipeType) { DataSourceType = DataSourceType.Attribute, Field1 = "Diameter", FieldOperation1 = CompareFieldOperation.Greater, CompareValue1 = 200 } },
            new ProcessInfo(PipeType) { ID = "2", ParendID = "1", Condition = "Yes", IsAction = true, Description = "Replace", Action = "Replace" },
            new ProcessInfo(PipeType) { ID = "3", ParendID = "1", Condition = "No", IsAction = true, Description = "Keep", Action = "No Action" }
        },
        ConnectorInfos = new List<ConnectorInfo>
        {
            new ConnectorInfo("1", "2", "Yes", ""),
            new ConnectorInfo("1", "3", "No", "")
        }
    };

    public void Dispose()
    {
        // The folder stays: it is the open project for the tests that follow.
        m_pPane.Close();
        // Restoring the registry leaves the shared service as the earlier tests had it, since the
        // service instance outlives this project.
        Service.AssetRegInfo = m_pPreviousRegInfo;
    }
}

// Its own collection: run before the survey import test, these runs used up the fixed time
// that test waits for its import.
[Collection("Risk")]
public class RiskTests
{
    [Fact]
    public void RiskRunScoresEachPipeFromItsLofAndCof()
    {
        using var project = new RiskProject();
        var service = project.Service;
        // LOF by age (from the install year), COF by diameter.
        var lof = RiskProject.AttributeItem("Age", "Age", (20, 2), (50, 6), (200, 10));
        // Diameter 100 falls in <= 200 (score 2), 300 in <= 400 (5), and 600 in <= 1000 (10).
        var cof = RiskProject.AttributeItem("Size", "Diameter", (200, 2), (400, 5), (1000, 10));

        // The isCof flag alone tells the run whether it is scoring likelihood or consequence; each
        // result holds one score per asset id.
        var lofRun = AssetAnalysisRunService.RunLofCof(service, lof, isCof: false);
        var cofRun = AssetAnalysisRunService.RunLofCof(service, cof, isCof: true);
        Assert.True(lofRun.Success, lofRun.Message);
        Assert.True(cofRun.Success, cofRun.Message);
        // Ages 70, 30 and 5 years; diameters 100, 300 and 600.
        Assert.Equal(new[] { 10f, 6f, 2f }, new[] { "P1", "P2", "P3" }.Select(id => lofRun.Results.Single(r => r.AssetId == id).Score));
        Assert.Equal(new[] { 2f, 5f, 10f }, new[] { "P1", "P2", "P3" }.Select(id => cofRun.Results.Single(r => r.AssetId == id).Score));

        // The LOF and COF lists refer by name to the Age and Size items run above, so those two
        // runs supply the inputs for this one.
        var risk = new RiskInfo
        {
            Name = "Base",
            LOFList = new List<string> { "Age" },
            COFList = new List<string> { "Size" },
            LOFDataSource = 1,
            RiskCaculationMethod = RiskCalcMethod.Normalization,
            RiskMatrices = RiskMatrix.GetRiskMatrixSeed()
        };
        var run = AssetAnalysisRunService.RunRisk(service, risk);

        Assert.True(run.Success, run.Message);
        // Results are read back through the service by the risk's name, not taken from the run
        // object, so this also confirms that the results can be found there.
        var results = service.GetRiskInfo("Base").RiskResults.ToDictionary(r => r.AssetId);
        // Risk is LOF x COF: 20, 30 and 20; P2 is the highest, at 100 % of the maximum.
        Assert.Equal(20f, results["P1"].RiskScore);
        Assert.Equal(30f, results["P2"].RiskScore);
        Assert.Equal(100f, results["P2"].NormalizedRisk);
        // P3's risk of 20 is below P2's 30, so its level from the seed matrix is expected to rank
        // lower.
        Assert.True(results["P2"].RiskLevel > results["P3"].RiskLevel);
    }

    [Fact]
    public void ACofWithoutClassesIsClassifiedFromTheLayerBeforeScoring()
    {
        using var project = new RiskProject();
        // The empty class list is filled in on this same object by the run, which is why the
        // assertions read cof.Classes afterwards.
        var cof = new COFItemInfo { Name = "Size", COFType = COFType.Attribute, FieldName = "Diameter", Classes = new List<ClassInfo>() };

        var run = AssetAnalysisRunService.RunLofCof(project.Service, cof, isCof: true);

        Assert.True(run.Success, run.Message);
        // Five equal intervals from 100 to 600, scoring 2 to 10.
        Assert.Equal(new[] { 200d, 300d, 400d, 500d, 600d }, cof.Classes.Select(c => c.Breaker));
        Assert.Equal(new[] { 2f, 4f, 6f, 8f, 10f }, cof.Classes.Select(c => c.Score));
        var scores = cof.GetResultDict();
        // P1's diameter of 100 lands in the first class (<= 200, score 2) and P3's 600 in the last
        // (<= 600, score 10).
        Assert.Equal(2f, scores["P1"].Score);
        Assert.Equal(10f, scores["P3"].Score);
    }

    [Fact]
    public void ACrossingCofScoresThePipesThatTheLayersFeaturesCross()
    {
        using var project = new RiskProject();
        // A crossing item names a layer instead of a field; with no classes given, the run is
        // expected to supply the crossing and not-crossing classes itself.
        var cof = new COFItemInfo { Name = "Roads", COFType = COFType.Crossing, LayerName = "Roads", Classes = new List<ClassInfo>() };

        var run = AssetAnalysisRunService.RunLofCof(project.Service, cof, isCof: true);

        Assert.True(run.Success, run.Message);
        var scores = run.Results.ToDictionary(r => r.AssetId);
        // Classified as crossing (10) or not crossing (0).
        Assert.Equal(10f, scores["P1"].Score);
        Assert.Equal(0f, scores["P2"].Score);
        Assert.Equal(0f, scores["P3"].Score);
    }

    [Fact]
    public async Task RemainingUsefulLifeIsTheLifeLeftReducedByTheRiskLof()
    {
        using var project = new RiskProject();
        // The LOF comes from the stored risk results.
        Assert.True(project.Service.SaveRiskInfoToDB(new RiskInfo
        {
            Name = "Base",
            RiskResults = new List<RiskResult> { new RiskResult { AssetId = "P1", LOF = 0.5f } }
        }));
        // P1 (CI) and P2 (DI) match no asset group and take DefaultLife 100; only P3's PVC group
        // sets a life of 60.
        var rul = new RULInfo
        {
            Name = "RUL",
            InstallYrFld = "InstallYear",
            DefaultLife = 100,
            GroupFld = "Material",
            AssetGroups = new List<RULAssetGroup> { new RULAssetGroup("PVC", 60) }
        };

        var run = await AssetAnalysisRunService.RunRulAsync(project.Service, rul);

        Assert.True(run.Success, run.Message);
        var results = rul.RULResults.ToDictionary(r => r.AssetId);
        Assert.Equal(15, results["P1"].RUL);   // (100 - 70) x (1 - 0.5)
        Assert.Equal(70, results["P2"].RUL);   // 100 - 30, no LOF
        Assert.Equal(55, results["P3"].RUL);   // PVC lives 60 years: 60 - 5
    }

    [Fact]
    public void TheRehabDecisionTreeSendsLargePipesToReplacementAndCostsThem()
    {
        using var project = new RiskProject();
        // Node 1 tests Diameter > 200 on the main layer, and its Yes and No connectors lead to the
        // Replace and No Action leaves.
        var rehab = RiskProject.LargePipesReplaced("RR");

        var run = AssetAnalysisRunService.RunRehab(project.Service, rehab);

        Assert.True(run.Success, run.Message);
        var plans = rehab.RehabPlans.ToDictionary(p => p.AssetId);
        // P1's 100 fails the diameter test, while P2's 300 and P3's 600 pass it.
        Assert.Equal("No Action", plans["P1"].Action);
        // A No Action plan carries no cost, while a Replace plan is priced above zero.
        Assert.Equal(0, plans["P1"].Cost);
        Assert.Equal("Replace", plans["P2"].Action);
        Assert.Equal("Replace", plans["P3"].Action);
        Assert.True(plans["P2"].Cost > 0);
    }

    [Fact]
    public void ACapitalProjectSumsItsPlansAndWeightsTheirRiskByLength()
    {
        using var project = new RiskProject();
        // The call below fills the group's Cost, Length, average risk and level range from its CIP
        // plans.
        var group = new ProjectContainer
        {
            Name = "CIP-1",
            CIP = new List<RehabPlan>
            {
                new RehabPlan { AssetId = "P1", Cost = 1000, Length = 100, RiskScore = 20, RiskLevel = RiskLevel.Medium },
                new RehabPlan { AssetId = "P2", Cost = 3000, Length = 300, RiskScore = 40, RiskLevel = RiskLevel.High }
            }
        };

        // Length weighting makes the 300-long P2 count three times as much as P1 in the average
        // risk score.
        AssetModule.CalculateProjectStatics(new List<ProjectContainer> { group }, true, GroupRiskNormMethod.Length);

        // The totals are 1000 + 3000 for cost and 100 + 300 for length.
        Assert.Equal(4000, group.Cost);
        Assert.Equal(400, group.Length);
        // 20 x 100/400 + 40 x 300/400
        Assert.Equal(35f, group.AverageRiskScore);
        // Medium and High are the lowest and highest levels among the two plans.
        Assert.Equal(RiskLevel.Medium, group.MinimumRiskLevel);
        Assert.Equal(RiskLevel.High, group.MaximumRiskLevel);
    }

    [Fact]
    public void AnMlRiskRunBandsEachPipeByItsPredictionScore()
    {
        using var project = new RiskProject();
        // The prediction file in the folder from GetAssetDataPath(true) gives P1 a score of 0.9
        // and P2 a score of 0.1; P3 has no entry and no input row.
        File.WriteAllText(Path.Combine(project.Service.GetAssetDataPath(true), "ModelResult.json"),
            "[{\"AssetId\":\"P1\",\"Score\":0.9},{\"AssetId\":\"P2\",\"Score\":0.1}]");
        // With the breakers at 0.3 and 0.6, P1's 0.9 lies above the high breaker and P2's 0.1
        // below the low one.
        var info = new RiskInfo { DividedByValue = true, LOFLowBreaker = 0.3, LOFHighBreaker = 0.6, RiskMatrices = RiskMatrix.GetRiskMatrixSeed() };

        // Both input rows set only an asset id and a COF of 1, so the two rows differ only in
        // their prediction scores.
        var results = AssetModule.CalculateRisk(false, null, new List<RiskResult> { new RiskResult { AssetId = "P1", COF = 1 }, new RiskResult { AssetId = "P2", COF = 1 } }, info, bSilentRun: true);

        // The seed's Low COF row: a high LOF is Medium, a low LOF Negligible.
        Assert.Equal(new[] { RiskLevel.Medium, RiskLevel.Negligible }, results.OrderBy(r => r.AssetId).Select(r => r.RiskLevel).ToArray());
    }

    [Fact]
    public void TheRiskSummaryReportCountsTheAssetsAndMilesOfEachRiskLevel()
    {
        using var project = new RiskProject();
        var results = new List<RiskResult>
        {
            new RiskResult { AssetId = "P1", RiskLevel = RiskLevel.High, Length = 5280 },
            new RiskResult { AssetId = "P2", RiskLevel = RiskLevel.High, Length = 5280 },
            new RiskResult { AssetId = "P3", RiskLevel = RiskLevel.Low, Length = 2640 }
        };

        // The summary report's rows and chart come from this array.
        var summary = AssetModule.GetRiskSummaryArray(results).ToDictionary(s => s.RiskLevel);

        Assert.Equal(2, summary["High"].Count);
        // Feet convert at 5280 per mile: 2 x 5280 = 10560 feet is 2 miles, and 2640 feet is 0.5
        // mile.
        Assert.Equal(2, summary["High"].Length);   // miles
        Assert.Equal(1, summary["Low"].Count);
        Assert.Equal(0.5, summary["Low"].Length);
    }
}
