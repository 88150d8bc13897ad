/*
 * Tests the sewer asset services: reading a conduit's attributes through a real ArcGIS map layer,
 * pricing draft rehabs from pipe and manhole defects, and the full pipe scoring run that writes
 * draft rehab and pipe score JSON files. StartSewerProject gives each test that needs it a sewer
 * registration on a fresh temporary folder. The pricing tests build inspections, defect codes and
 * cost rows in memory and read the results back from the inspection or the drafts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using Newtonsoft.Json;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.AssetModule.Tests;

[Collection("AssetModule")]
public class ServiceTests
{
    /// <summary>A sewer registration whose asset data lives in a fresh folder.</summary>
    private static string StartSewerProject()
    {
        TestBootstrapper.Start();
        string folder = Path.Combine(Path.GetTempPath(), "asset-service-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // This replaces the shared registration, so every later AssetService call in the test sees
        // this sewer folder.
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetCategory = AssetCategory.Sewer, AssetDataPath = folder };
        return folder;
    }

    [Fact]
    public void ReadingConduitAttributesReturnsTheMappedLayersRowsForTheAsset()
    {
        string folder = StartSewerProject();
        // The project file is created empty and opened before the geodatabase, map and map pane
        // are made.
        File.WriteAllText(Path.Combine(folder, "Test.aprx"), "");
        Project.OpenAsync(Path.Combine(folder, "Test.aprx")).Wait();
        string gdbPath = Path.Combine(folder, "sewer.gdb");
        // A file geodatabase inside the folder, holding one Conduits polyline class in Web
        // Mercator.
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(gdbPath)));
        var builder = new SchemaBuilder(gdb);
        builder.Create(new FeatureClassDescription("Conduits",
            new[] { FieldDescription.CreateStringField("FACILITYID", 20), new FieldDescription("DIAMETER", FieldType.Double) },
            new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        Assert.True(builder.Build());
        var conduits = gdb.OpenDataset<FeatureClass>("Conduits");
        // Both conduits have the same shape, so only FACILITYID tells them apart.
        foreach (var (id, diameter) in new[] { ("C1", 300d), ("C2", 450d) })
        {
            using var buffer = conduits.CreateRowBuffer();
            buffer["FACILITYID"] = id;
            buffer["DIAMETER"] = diameter;
            buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(0, 0), MapPointBuilderEx.CreateMapPoint(100, 0) }, SpatialReferences.WebMercator);
            // The returned row is disposed at once; only the stored record is needed.
            conduits.CreateRow(buffer).Dispose();
        }
        var map = MapFactory.Instance.CreateMap("Network");
        LayerFactory.Instance.CreateFeatureLayer(conduits, map, 0, "Conduits");
        FrameworkApplication.Panes.CreateMapPaneAsync(map).Wait();
        // The layer mapping ties the Conduit asset type to the Conduits layer and its ID field,
        // and GetAttributes finds C2 through that mapping.
        var mapping = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)SewerAssetType.Conduit);
        mapping.LayerName = "Conduits";
        mapping.IDField = "FACILITYID";

        var result = new AssetDataService(AssetFeatureSourceFactory.CreateArcGis())
            .GetAttributes(new AssetAttributesRequest("sewer", "Conduit", AssetId: "C2", Fields: new[] { "FACILITYID", "DIAMETER" }));

        // Reason is used as the assertion message, so a refusal shows why it happened.
        Assert.True(result.Ready, result.Reason);
        // Single also proves that C1 was not returned.
        var row = Assert.Single(result.Rows);
        Assert.Equal("C2", row["FACILITYID"]);
        Assert.Equal(450d, Convert.ToDouble(row["DIAMETER"]));
    }

    [Fact]
    public void AContinuousTapDefectWhoseRepairCombinesIsPricedOnce()
    {
        var inspection = new Inspection { InspectionID = 1, PipeID = "P1" };
        // S01 at 10 and F01 at 20 mark the start and finish of one continuous TFA defect.
        inspection.Conditions.Add(new Condition { PACP_Code = "TFA", Distance = 10, Continuous = "S01" });
        inspection.Conditions.Add(new Condition { PACP_Code = "TFA", Distance = 20, Continuous = "F01" });
        var codes = new List<DefectCode> { new DefectCode { Code = "TFA", RehabMethod = "Point Repair" } };
        // With CostEach at 500 and RehabCostOption.Each, a total of 500 means one repair was
        // priced, not one per condition.
        var costs = new List<RehabCost> { new RehabCost { Name = "Point Repair", CostEach = 500, RehabBuffer = 1, CombineDistance = 5 } };

        new PipeInspectionProcessor().Score(new List<Inspection> { inspection }, codes, costs, RehabCostOption.Each, true);

        Assert.Equal(500, inspection.TotalCost);
    }

    [Fact]
    public void ARepairSpanThatGrowsOverAnotherOfItsMethodIsCountedOnce()
    {
        var inspection = new Inspection { InspectionID = 1, PipeID = "P1" };
        // A crack runs from 5 to 32 with breaks at 10 and 30 inside it, and all of them are
        // repaired by lining.
        foreach (var (code, at, run) in new[] { ("CL", 5d, "S01"), ("B", 10d, ""), ("B", 30d, ""), ("CL", 32d, "F01") })
            inspection.Conditions.Add(new Condition { PACP_Code = code, Distance = at, Continuous = run });
        var codes = new List<DefectCode> { new DefectCode { Code = "B", RehabMethod = "Lining" }, new DefectCode { Code = "CL", RehabMethod = "Lining" } };
        var costs = new List<RehabCost> { new RehabCost { Name = "Lining", CostEach = 500, RehabBuffer = 1, CombineDistance = 2 } };

        // The break at 10 joins the break at 30 only through the crack from 5 to 32 that comes after it.
        new PipeInspectionProcessor().Score(new List<Inspection> { inspection }, codes, costs, RehabCostOption.Each, true);

        // One repair of length 29: the crack's 27 widened by the buffer of 1 at each end, giving 4
        // to 33.
        Assert.Equal((1, 29d), (inspection.RehabCount, inspection.RehabLength));
    }

    [Fact]
    public void AContinuousManholeDefectGivesOneDraftRehabFromItsStartToItsFinish()
    {
        var inspection = new ManholeInspection { InspectionID = 1, AssetId = "MH1", Wall_Depth = 10 };
        inspection.Conditions.Add(new ManholeCondition { MACP_Code = "CM", Distance = 2, Continuous = "S01" });
        inspection.Conditions.Add(new ManholeCondition { MACP_Code = "CM", Distance = 5, Continuous = "F01" });
        var codes = new List<DefectCode> { new DefectCode { Code = "CM", RehabMethod = "Lining" } };
        // No CombineDistance is set here; only the buffer of 1 is applied around the run.
        var costs = new List<RehabCost> { new RehabCost { Name = "Lining", CostEach = 500, RehabBuffer = 1 } };

        var drafts = new ManholeInspectionProcessor().Build("Survey1", new List<ManholeInspection> { inspection }, codes, costs, RehabCostOption.Each);

        var draft = Assert.Single(drafts);
        // Distance 1 is the start at 2 minus the buffer, and the length of 5 runs to the finish at
        // 5 plus the buffer, which is 6.
        Assert.Equal((1d, 5d), (draft.Distance, draft.Length));
    }

    [Fact]
    public void ScoringAPipeInspectionGradesItsDefectsAndWritesTheDraftRehabAndPipeScores()
    {
        string folder = StartSewerProject();
        // The cost table and the pipe score output both live under AssetData/Conduit in the
        // registration's folder.
        string pipeData = Path.Combine(folder, "AssetData", "Conduit");
        Directory.CreateDirectory(pipeData);
        // The project's repair cost table: a point repair covers 2.5 on each side of the defect.
        File.WriteAllText(Path.Combine(pipeData, "RRCostTable.json"), JsonConvert.SerializeObject(new List<RehabCost>
        {
            new RehabCost { Name = "Point Repair", AssetMaterial = "", CostOption = 0, CostEach = 500, CostPerSize = 10, CostPerLength = 80, RehabBuffer = 2.5 }
        }));
        // One pipe of length 100 with a single B defect at 12.
        var inspection = new Inspection { InspectionID = 1, PipeID = "P1", Total_Length = 100, Date = new DateTime(2024, 5, 1) };
        inspection.Conditions.Add(new Condition { PACP_Code = "B", Distance = 12 });
        var info = new PipeInspectionInfo { Name = "Survey1", DefectCodeStandardId = "pacp-v7", Inspections = new List<Inspection> { inspection } };

        // RunPipe scores the inspection, writes the drafts to the file named in the summary, and
        // writes the pipe scores.
        InspectionScoreSummary summary = new SewerInspectionWorkflow().RunPipe(info);

        Assert.Equal(1, summary.ScoredInspectionCount);
        Assert.Equal(4, inspection.Conditions[0].Score);
        Assert.Equal(4, inspection.StructuralPeakScore);
        var draft = Assert.Single(JsonConvert.DeserializeObject<List<DraftRehabResult>>(File.ReadAllText(summary.DraftRehabFile)));
        Assert.Equal(("P1", "B", "Point Repair"), (draft.AssetID, draft.Code, draft.DraftRehabMethod));
        // The point repair's buffer of 2.5 on each side gives a length of 5, compared to six
        // decimal places.
        Assert.Equal(5, draft.Length, 6);
        Assert.True(draft.Cost > 0);
        // The pipe score file is named after the survey, Survey1.
        var scores = JsonConvert.DeserializeObject<List<PipeScoreResult>>(File.ReadAllText(Path.Combine(pipeData, "PipeScore", "Survey1.json")));
        Assert.Equal("P1", Assert.Single(scores).PipeID);
        Assert.Equal(4, scores[0].StructuralPeakScore);
        Assert.Equal(1, scores[0].CountOfDefects);
    }
}
