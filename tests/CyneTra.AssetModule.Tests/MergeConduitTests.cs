/*
 * Loads a small SWMM network into the shared ModelService, runs the conduit merge dialog on it and
 * checks the model it leaves behind. A last test picks a subcatchment from a map point. The
 * constructor opens a throwaway project in a unique temp folder and sets it as the project key and
 * path. It then reads the network from Base.inp, builds Model.gdb with conduit, junction and
 * subcatchment layers, and maps those layers by type in a sewer AssetRegInfo. Dispose closes
 * leftover module forms and the map pane, then clears the model and registry so the next test
 * starts empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.AssetModule.Tests;

/// <summary>Merge Conduits (behind the sewer licence check, which refuses here) and the split subcatchment tool's pick on a sewer twin whose layers are in the project's own Model.gdb.</summary>
[Collection("Risk")]
public sealed class MergeConduitTests : IDisposable
{
    /// <summary>
    /// A straight chain MH1, C1, MH2, C2, MH3, C3, OF1, spaced 100 apart on y=0. The only
    /// dry-weather flow is at MH2, so removing MH2 has to move that flow somewhere.
    /// </summary>
    private const string Network = @"[OPTIONS]
FLOW_UNITS  CFS

[JUNCTIONS]
MH1  100  5  0  0  0
MH2  100  5  0  0  0
MH3  100  5  0  0  0

[OUTFALLS]
OF1  95  FREE  NO

[CONDUITS]
C1  MH1  MH2  100  0.013  0  0  0  0
C2  MH2  MH3  100  0.013  0  0  0  0
C3  MH3  OF1  100  0.013  0  0  0  0

[XSECTIONS]
C1  CIRCULAR  1  0  0  0  1
C2  CIRCULAR  1  0  0  0  1
C3  CIRCULAR  1  0  0  0  1

[DWF]
MH2  FLOW  0.5

[COORDINATES]
MH1  0    0
MH2  100  0
MH3  200  0
OF1  300  0
";

    private readonly string folder = Path.Combine(Path.GetTempPath(), "cynetra-merge-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Kept so that Dispose can close the map pane this fixture opened.
    /// </summary>
    private readonly Pane pane;

    public MergeConduitTests()
    {
        TestBootstrapper.Start();
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(folder, "Site.aprx")).Wait();
        // The project key and path point at the temp folder, where Model.gdb is created below.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(folder, "Site.aprx"));
        ProjectService.GetInstance().SetProjectPath(folder);
        File.WriteAllText(Path.Combine(folder, "Base.inp"), Network);
        string error = "";
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        ModelService.GetInstance().SWMMModelInfo = SWMMModelInfo.GetSWMMModelInfo(Path.Combine(folder, "Base.inp"), ref error);
        var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(folder + "\\Model.gdb")));
        var schema = new SchemaBuilder(gdb);
        schema.Create(new FeatureClassDescription("Conduits", new[] { FieldDescription.CreateStringField("ASSETID", 20) }, new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        schema.Create(new FeatureClassDescription("Junctions", new[] { FieldDescription.CreateStringField("ASSETID", 20) }, new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
        schema.Create(new FeatureClassDescription("Subcatchments", new[] { FieldDescription.CreateStringField("ASSETID", 20) }, new ShapeDescription(GeometryType.Polygon, SpatialReferences.WebMercator)));
        Assert.True(schema.Build());
        // Manhole MH2 at (100, 0) and subcatchment S1 around it.
        foreach (var (name, id, shape) in new (string, string, Geometry)[] { ("Junctions", "MH2", MapPointBuilderEx.CreateMapPoint(100, 0, SpatialReferences.WebMercator)),
            ("Subcatchments", "S1", PolygonBuilderEx.CreatePolygon(EnvelopeBuilderEx.CreateEnvelope(50, -50, 150, 50, SpatialReferences.WebMercator))) })
        {
            using var table = gdb.OpenDataset<FeatureClass>(name);
            using var buffer = table.CreateRowBuffer();
            buffer["ASSETID"] = id;
            buffer["SHAPE"] = shape;
            table.CreateRow(buffer).Dispose();
        }
        var map = MapFactory.Instance.CreateMap("Network");
        LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>("Conduits"), map, 0, "Conduits");
        LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>("Junctions"), map, 1, "Junctions");
        LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>("Subcatchments"), map, 2, "Subcatchments");
        pane = (Pane)FrameworkApplication.Panes.CreateMapPaneAsync(map).Result;
        var reg = new AssetRegInfo { AssetCategory = AssetCategory.Sewer, AssetDataPath = folder };
        // Each sewer asset type is mapped to its layer with ASSETID as the ID field, which is how
        // the tools find conduits, junctions and subcatchments.
        foreach (var (type, layer) in new[] { (SewerAssetType.Conduit, "Conduits"), (SewerAssetType.Junction, "Junctions"), (SewerAssetType.Subcatchment, "Subcatchments") })
            (reg.LayerMappingInfo((int)type).LayerName, reg.LayerMappingInfo((int)type).IDField) = (layer, "ASSETID");
        AssetService.GetInstance().AssetRegInfo = reg;
    }

    public void Dispose()
    {
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
        pane.Close();
        ModelService.GetInstance().SWMMModelInfo = null;
        AssetService.GetInstance().AssetRegInfo = null;
    }

    [Fact]
    public void MergedConduitsHandTheRemovedJunctionsInflowsUpstreamWhenAskedTo()
    {
        var form = new Skeletonizer.frmMergeConduit();
        // InitAsync is waited on synchronously, and the dialog is shown modally only if it
        // succeeded; the steps then run while it is up.
        AssetFormTests.Drive(() => { if (form.InitAsync().Result) form.ShowDialog(); }, forms =>
        {
            // Waits until the dialog is on screen before choosing the inflow handling and running
            // the merge.
            if (!forms.Contains(form) || !form.Visible) return false;
            ((ComboBox)form.Controls.Find("cmbInflow", true).Single()).SelectedItem = "Upstream";
            ((Button)form.Controls.Find("btnRun", true).Single()).PerformClick();
            return true;
        }, RiskGroupingTests.CloseFinishedProgress, forms =>
        {
            form.Close();
            return true;
        });

        var model = ModelService.GetInstance().SWMMModelInfo;
        // MH2 goes with C2; C1 runs from MH1 to MH3 and MH1 takes MH2's dry-weather flow.
        Assert.Equal(new[] { "MH1", "MH3" }, model.Junctions.Select(j => j.AssetId));
        // C1 absorbs C2: it keeps its ID and now ends at C2's end node, MH3.
        Assert.Equal(("MH1", "MH3"), model.Conduits.Where(c => c.AssetId == "C1").Select(c => (c.FromNodeId, c.ToNodeId)).Single());
        Assert.NotNull(model.Junctions[0].Inflows?.DWFs?.SingleOrDefault());
        Assert.Null(model.Junctions[1].Inflows);
    }

    [Fact]
    public void TheMergedConduitTakesOnTheVerticesOfTheConduitItAbsorbs()
    {
        // Gives C2 one interior vertex at (150,10), so the merge has geometry to carry over.
        ModelService.GetInstance().SWMMModelInfo.Conduits.Single(c => c.AssetId == "C2").Points = new() { new Vertix(150, 10) };
        var form = new Skeletonizer.frmMergeConduit();
        AssetFormTests.Drive(() => { if (form.InitAsync().Result) form.ShowDialog(); }, forms =>
        {
            if (!forms.Contains(form) || !form.Visible) return false;
            ((Button)form.Controls.Find("btnRun", true).Single()).PerformClick();
            return true;
        }, RiskGroupingTests.CloseFinishedProgress, forms =>
        {
            form.Close();
            return true;
        });

        var merged = ModelService.GetInstance().SWMMModelInfo.Conduits.Single(c => c.AssetId == "C1");
        // Only C2's vertex appears: MH2's position (100,0) is not added as a bend, and C1 had no
        // vertices of its own.
        Assert.Equal(new[] { (150d, 10d) }, merged.Points?.Select(p => (p.X, p.Y)));
    }

    [Fact]
    public void TheSplitSubcatchmentToolPicksTheSubcatchmentUnderAClickOnItsManhole()
    {
        // The tool's pick, as its click makes it.
        var picked = QueuedTask.Run(() => AssetModule.SelectAsset(AssetIDType.SubCatch, MapPointBuilderEx.CreateMapPoint(100, 0, SpatialReferences.WebMercator), true, true)).Result;

        // The pick above ran through QueuedTask.Run on the ArcGIS worker thread, with Result
        // blocking until it finished. The point (100,0) is MH2 and lies inside S1's envelope,
        // which runs from (50,-50) to (150,50).
        Assert.Equal("S1", picked?.AssetID);
    }
}
