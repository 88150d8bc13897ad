/*
 * Builds throwaway projects on disk and runs the water network tools and the sewer survey tools
 * against them. NetworkToolsProject and SurveyProject each make a unique temp folder holding an
 * empty project file and open it. Each then creates a file geodatabase with the needed feature
 * classes and tables, fills in a few rows, adds them to a new map and opens a map pane. Last, each
 * points the shared AssetService's registry at the folder. A test constructs the project first,
 * then owns the UI thread, then creates the form and waits on its tasks through Pump. Disposing
 * the project clears the registry and deletes the folder.
 */
using System;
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
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.AssetModule.Tests;

/// <summary>
/// A water project of its own with the registry's default layer names: fittings J1 (0,0) and
/// J2 (100,0) in "wFitting", and in "wPump" pump PU1 from J1 to J2 drawn backwards and pump PU2
/// from J1 to J2 drawn forwards; mains P1 along y=0 and P2 along y=50 in "wPressurizedMain".
/// </summary>
public sealed class NetworkToolsProject : IDisposable
{
    public NetworkToolsProject()
    {
        // The framework must be started before a project can be opened or a geodatabase created.
        TestBootstrapper.Start();
        // A fresh GUID-named folder per instance keeps tests from sharing or colliding over files.
        Folder = Path.Combine(Path.GetTempPath(), "cynetra-tools-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, "Tools.aprx"), "");
        Project.OpenAsync(Path.Combine(Folder, "Tools.aprx")).Wait();
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(Folder, "water.gdb"))));
        var builder = new SchemaBuilder(gdb);
        // String fields are 20 characters wide, which is enough for every ID used here.
        builder.Create(new FeatureClassDescription("wFitting", new[] { FieldDescription.CreateStringField("FacilityID", 20) },
            new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
        builder.Create(new FeatureClassDescription("wPump",
            new[] { FieldDescription.CreateStringField("FacilityID", 20), FieldDescription.CreateStringField("FromNodeId", 20), FieldDescription.CreateStringField("ToNodeId", 20) },
            new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        builder.Create(new FeatureClassDescription("wPressurizedMain", new[] { FieldDescription.CreateStringField("FacilityID", 20), new FieldDescription("Breaks", FieldType.Integer) },
            new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        builder.Create(new FeatureClassDescription("Breaks", new[] { FieldDescription.CreateStringField("BreakID", 20) },
            new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
        Assert.True(builder.Build());

        var fittings = gdb.OpenDataset<FeatureClass>("wFitting");
        Add(fittings, Point(0, 0), ("FacilityID", "J1"));
        Add(fittings, Point(100, 0), ("FacilityID", "J2"));
        Pumps = gdb.OpenDataset<FeatureClass>("wPump");
        // PU1's line is drawn from (100,0), which is J2, to (0,0), which is J1, so it runs against
        // its FromNodeId J1. PU2 runs from J1 to J2, as its attributes say.
        Add(Pumps, Line(100, 0, 0, 0), ("FacilityID", "PU1"), ("FromNodeId", "J1"), ("ToNodeId", "J2"));
        Add(Pumps, Line(0, 0, 100, 0), ("FacilityID", "PU2"), ("FromNodeId", "J1"), ("ToNodeId", "J2"));
        Pipes = gdb.OpenDataset<FeatureClass>("wPressurizedMain");
        Add(Pipes, Line(0, 0, 100, 0), ("FacilityID", "P1"));
        Add(Pipes, Line(0, 50, 100, 50), ("FacilityID", "P2"));
        var breaks = gdb.OpenDataset<FeatureClass>("Breaks");
        // Distances to the nearest main: B1 is 3 and B2 is 4 from P1 on y=0, B3 is 4 from P2 on
        // y=50, and B4 is 150 from P2.
        Add(breaks, Point(20, 3), ("BreakID", "B1"));
        Add(breaks, Point(60, -4), ("BreakID", "B2"));
        Add(breaks, Point(50, 46), ("BreakID", "B3"));
        Add(breaks, Point(50, 200), ("BreakID", "B4"));

        var map = MapFactory.Instance.CreateMap("Network");
        // The layers keep their dataset names, which are the registry's default layer names that
        // the tools look up.
        foreach (var layer in new[] { "wFitting", "wPump", "wPressurizedMain", "Breaks" })
            LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>(layer), map, 0, layer);
        FrameworkApplication.Panes.CreateMapPaneAsync(map).Wait();

        // AssetService is a single shared instance, so the registry set here is what every tool
        // sees, and Dispose must clear it again.
        Service = AssetService.GetInstance();
        Service.AssetRegInfo = new AssetRegInfo { AssetDataPath = Folder };
    }

    public string Folder { get; }
    public AssetService Service { get; }
    public FeatureClass Pumps { get; }
    public FeatureClass Pipes { get; }

    private static MapPoint Point(double x, double y) => MapPointBuilderEx.CreateMapPoint(x, y, SpatialReferences.WebMercator);

    private static Polyline Line(double x1, double y1, double x2, double y2) =>
        PolylineBuilderEx.CreatePolyline(new[] { Point(x1, y1), Point(x2, y2) }, SpatialReferences.WebMercator);

    private static void Add(FeatureClass featureClass, Geometry shape, params (string Field, object Value)[] values)
    {
        // Attribute values are set by field name, then the geometry goes into SHAPE. The created
        // row is disposed at once, because only the stored data is needed.
        using var buffer = featureClass.CreateRowBuffer();
        foreach (var (field, value) in values) buffer[field] = value;
        buffer["SHAPE"] = shape;
        featureClass.CreateRow(buffer).Dispose();
    }

    public T Read<T>(FeatureClass featureClass, string id, Func<Feature, T> read)
    {
        // The id is quoted into the where clause as is, so it must be one of the plain IDs used
        // here. Only classes with a FacilityID field can be read this way.
        using var cursor = featureClass.Search(new QueryFilter { WhereClause = "FacilityID = '" + id + "'" });
        // Fails the test if no feature has that ID; only the first match is read.
        Assert.True(cursor.MoveNext());
        // The cursor is disposed when this method returns, so read must pull out what it needs
        // rather than keep the feature.
        return read((Feature)cursor.Current);
    }

    /// <summary>
    /// Waits for a form's task on the form's own thread (the UI thread the test owns), running the
    /// message loop so the continuations the form posts to it can run.
    /// </summary>
    public static T Pump<T>(Task<T> task)
    {
        // Gives up after at most 1000 rounds of 10 ms, about ten seconds. The assert below then
        // turns a hung task into a failure instead of a blocked run.
        for (int i = 0; i < 1000 && !task.IsCompleted; i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        Assert.True(task.IsCompleted);
        // Result rethrows a faulted task's exception wrapped in an AggregateException.
        return task.Result;
    }

    public void Dispose()
    {
        // Cleared first, so no later test sees a registry that points at a deleted folder.
        Service.AssetRegInfo = null;
        // An IOException from files still held open is ignored, so cleanup never fails the test.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

[Collection("AssetModule")]
public class NetworkToolsTests
{
    [Fact]
    public void FixingPumpDirectionsFlipsOnlyTheLineDrawnFromItsToNode()
    {
        using var project = new NetworkToolsProject();
        // The UI thread is owned before the form is created, so the form and the continuations it
        // posts run on that thread.
        using var ui = UiThread.Own();
        using var form = new frmPumpValveDirection();

        // No other call follows, so InitAsync(true) on its own has to apply the direction fix.
        Assert.True(NetworkToolsProject.Pump(form.InitAsync(true)));

        // PU1 now starts at its from node J1 (0,0); PU2 was already right and is left alone.
        MapPoint pu1Start = project.Read(project.Pumps, "PU1", f => ((Polyline)f.GetShape()).Points.First());
        MapPoint pu2Start = project.Read(project.Pumps, "PU2", f => ((Polyline)f.GetShape()).Points.First());
        Assert.Equal((0d, 0d), (pu1Start.X, pu1Start.Y));
        Assert.Equal((0d, 0d), (pu2Start.X, pu2Start.Y));
    }

    [Fact]
    public void BreakHistoryCountsEachBreakOnItsNearestPipeWithinTheDistance()
    {
        using var project = new NetworkToolsProject();
        using var ui = UiThread.Own();
        using var form = new frmGeoBreakHistory();
        Assert.True(NetworkToolsProject.Pump(form.InitAsync()));

        // 10 is the search distance: B1 (3 away), B2 (4) and B3 (4) fall within it, while B4 (150)
        // does not.
        var result = NetworkToolsProject.Pump(form.AssignBreaksAsync("Breaks", 10, "Breaks"));

        // B1 and B2 lie near P1, B3 near P2; B4 is 150 away from any pipe.
        Assert.Equal((4, 3), result);
        // P1 is credited with B1 and B2, and P2 with B3 only.
        Assert.Equal(2, project.Read(project.Pipes, "P1", f => Convert.ToInt32(f["Breaks"])));
        Assert.Equal(1, project.Read(project.Pipes, "P2", f => Convert.ToInt32(f["Breaks"])));
    }
}

/// <summary>
/// A sewer survey of its own: the pipe "S-1" from MH-1 to MH-2 in the water registry's pipe
/// layer, and the surveyor's tables "SurveyInspections" (inspection 7 on MH-1 to MH-2) and
/// "SurveyConditions" (a broken pipe and two longitudinal cracks of inspection 7).
/// </summary>
public sealed class SurveyProject : IDisposable
{
    public SurveyProject()
    {
        TestBootstrapper.Start();
        Folder = Path.Combine(Path.GetTempPath(), "cynetra-survey-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        File.WriteAllText(Path.Combine(Folder, "Survey.aprx"), "");
        Project.OpenAsync(Path.Combine(Folder, "Survey.aprx")).Wait();
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(Folder, "survey.gdb"))));
        var builder = new SchemaBuilder(gdb);
        // The From and To structure fields let header QA find this pipe from an inspection's
        // manholes.
        builder.Create(new FeatureClassDescription("wPressurizedMain",
            new[] { FieldDescription.CreateStringField("FacilityID", 20), FieldDescription.CreateStringField("FromStructureID", 20), FieldDescription.CreateStringField("ToStructureID", 20) },
            new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        builder.Create(new TableDescription("SurveyInspections",
            new[] { new FieldDescription("InspectionID", FieldType.Integer), FieldDescription.CreateStringField("Upstream_MH", 20), FieldDescription.CreateStringField("Downstream_MH", 20), FieldDescription.CreateStringField("Direction", 20) }));
        builder.Create(new TableDescription("SurveyConditions",
            new[] { new FieldDescription("ConditionID", FieldType.Integer), new FieldDescription("InspectionID", FieldType.Integer), new FieldDescription("Distance", FieldType.Double), FieldDescription.CreateStringField("PACP_Code", 10) }));
        Assert.True(builder.Build());

        var pipes = gdb.OpenDataset<FeatureClass>("wPressurizedMain");
        using (var buffer = pipes.CreateRowBuffer())
        {
            buffer["FacilityID"] = "S-1";
            buffer["FromStructureID"] = "MH-1";
            buffer["ToStructureID"] = "MH-2";
            buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(0, 0), MapPointBuilderEx.CreateMapPoint(80, 0) }, SpatialReferences.WebMercator);
            pipes.CreateRow(buffer).Dispose();
        }
        var inspections = gdb.OpenDataset<Table>("SurveyInspections");
        // Inspection 7's manholes match S-1's FromStructureID and ToStructureID.
        AddRow(inspections, ("InspectionID", 7), ("Upstream_MH", "MH-1"), ("Downstream_MH", "MH-2"), ("Direction", "Downstream"));
        var conditions = gdb.OpenDataset<Table>("SurveyConditions");
        // Condition IDs 1 to 3 let the import test put the codes back in order as B, CL, CL.
        AddRow(conditions, ("ConditionID", 1), ("InspectionID", 7), ("Distance", 12.5), ("PACP_Code", "B"));
        AddRow(conditions, ("ConditionID", 2), ("InspectionID", 7), ("Distance", 30.0), ("PACP_Code", "CL"));
        AddRow(conditions, ("ConditionID", 3), ("InspectionID", 7), ("Distance", 41.0), ("PACP_Code", "CL"));

        var map = MapFactory.Instance.CreateMap("Sewer");
        LayerFactory.Instance.CreateFeatureLayer(pipes, map, 0, "wPressurizedMain");
        // The survey tables go into the map as standalone tables, under the names the import test
        // selects as sources.
        StandaloneTableFactory.Instance.CreateStandaloneTable(inspections, map, 0, "SurveyInspections");
        StandaloneTableFactory.Instance.CreateStandaloneTable(conditions, map, 0, "SurveyConditions");
        FrameworkApplication.Panes.CreateMapPaneAsync(map).Wait();

        Service = AssetService.GetInstance();
        Service.AssetRegInfo = new AssetRegInfo { AssetDataPath = Folder };
    }

    public string Folder { get; }
    public AssetService Service { get; }

    private static void AddRow(Table table, params (string Field, object Value)[] values)
    {
        using var buffer = table.CreateRowBuffer();
        foreach (var (field, value) in values) buffer[field] = value;
        table.CreateRow(buffer).Dispose();
    }

    public void Dispose()
    {
        Service.AssetRegInfo = null;
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

[Collection("AssetModule")]
public class InspectionTests
{
    [Fact]
    public void SurveyImportReadsInspectionsAndConditionsFromTheSurveyTables()
    {
        using var project = new SurveyProject();
        using var ui = UiThread.Own();
        using var form = new frmImportSurveyData();
        // Starts from default settings; the source type, sources and field mappings are then set
        // one by one before importing.
        Assert.True(NetworkToolsProject.Pump(form.InitAsync(new SurveyImportSettings())));

        // The steps follow the order a user fills the dialog in: source type, then sources, then
        // auto mapping, then import.
        NetworkToolsProject.Pump(Done(form.SetSemanticValueAsync("datasourceType", "table")));
        NetworkToolsProject.Pump(Done(form.SetSemanticValueAsync("inspectionSource", "SurveyInspections")));
        NetworkToolsProject.Pump(Done(form.SetSemanticValueAsync("conditionSource", "SurveyConditions")));
        NetworkToolsProject.Pump(Done(form.InvokeSemanticCommandAsync("autoMapInspections")));
        NetworkToolsProject.Pump(Done(form.InvokeSemanticCommandAsync("autoMapConditions")));
        NetworkToolsProject.Pump(Done(form.ImportSemanticAsync()));

        // The import flag and both result lists are read straight from the form's fields.
        Assert.True(form.m_bImport);
        var inspection = Assert.Single(form.m_pInspections);
        // IDs come back as long, hence 7L.
        Assert.Equal((7L, "MH-1", "MH-2"), (inspection.InspectionID, inspection.Upstream_MH, inspection.Downstream_MH));
        Assert.Equal(new[] { "B", "CL", "CL" }, form.m_pConditions.OrderBy(c => c.ConditionID).Select(c => c.PACP_Code));
        Assert.All(form.m_pConditions, c => Assert.Equal(7L, c.InspectionID));
    }

    [Fact]
    public void ScoringGivesThePeakAndTotalOfTheDefectGrades()
    {
        using var project = new SurveyProject();
        var inspection = new Inspection { InspectionID = 7, PipeID = "S-1", Upstream_MH = "MH-1", Downstream_MH = "MH-2" };
        // One condition per code, at distances 0, 10 and 20.
        inspection.Conditions = new[] { "B", "CL", "CL" }.Select((code, i) => new Condition { ConditionID = i + 1, InspectionID = 7, PACP_Code = code, Distance = 10 * i }).ToList();
        var info = new PipeInspectionInfo { Name = "Survey", Inspections = new System.Collections.Generic.List<Inspection> { inspection } };

        // RunPipe scores the inspection in place and returns a summary of what it scored.
        var summary = new SewerInspectionWorkflow().RunPipe(info);

        // PACP v7 grades: broken 4, longitudinal crack 2.
        Assert.Equal(1, summary.ScoredInspectionCount);
        Assert.Equal(4, inspection.PeakScore);
        // The total of 8 is 4 for B plus 2 for each CL; the peak is the highest single grade, 4.
        Assert.Equal(8, inspection.TotalScore);
    }

    [Fact]
    public void HeaderQaFindsThePipeAndCountsEveryMissingHeaderField()
    {
        using var project = new SurveyProject();
        using var ui = UiThread.Own();
        // PipeID is left unset, so QA has to find it; Material is set, so it is not among the
        // missing fields.
        var inspection = new Inspection { InspectionID = 7, Upstream_MH = "MH-1", Downstream_MH = "MH-2", Direction = "Downstream", Material = "VCP" };

        string report = NetworkToolsProject.Pump(InspectionModule.QCInspectionsAsync(new System.Collections.Generic.List<Inspection> { inspection }));

        // The pipe comes from the manholes; surveyor, certificate, street, height and shape are
        // missing: 5 errors of 32.
        Assert.Equal("S-1", inspection.PipeID);
        // 27/32 is the 32 header fields checked minus the 5 empty ones.
        Assert.Equal(27d / 32d, inspection.HeaderAccuracyLevel);
        Assert.Contains("Surveyed_By: empty value.", report);
    }

    /// <summary>
    /// Turns a Task with no result into the Task&lt;T&gt; that Pump requires; a fault still
    /// surfaces through the await.
    /// </summary>
    private static async Task<bool> Done(Task task)
    {
        await task;
        return true;
    }
}
