using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The network editing controls of the ribbon (Redraw Network, the Add Node tool, Delete
/// Selection) on the small water twin, whose Model.gdb and layers the program makes itself.
/// </summary>
public class NetworkEditTests
{
    /// <summary>The project opened in the host, its twin geodatabase made and its layers added to the map as the twin builder does.</summary>
    static Map TwinMap(WaterProject project)
    {
        // The host's worker resumes on itself (a form an earlier test made there leaves it a WinForms context).
        QueuedTask.Run(() => SynchronizationContext.SetSynchronizationContext(null)).Wait();
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).Wait();
        var map = MapFactory.Instance.CreateMap("Network");
        PaneExtensions.CreateMapPaneAsync(ArcGIS.Desktop.Framework.FrameworkApplication.Panes, map).Wait();
        Assert.True(Task.Run(() => ModelModule.CreateNewDatabaseAsync(SpatialReferences.WebMercator, map)).Result);
        return map;
    }

    /// <summary>The asset IDs in the map's layer of the asset type.</summary>
    static string[] Ids(Map map, WaterAssetType type) => QueuedTask.Run(() =>
    {
        using var rows = Layer(map, type).Search();
        var ids = new List<string>();
        while (rows.MoveNext()) ids.Add((string)rows.Current["AssetID"]);
        return ids.OrderBy(id => id).ToArray();
    }).Result;

    static FeatureLayer Layer(Map map, WaterAssetType type) =>
        map.FindLayers(AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)type).LayerName).OfType<FeatureLayer>().Single();

    /// <summary>Keeps the UI thread's messages flowing until the condition holds (false after 10 s).</summary>
    static bool Until(Func<bool> condition)
    {
        using var ui = UiThread.Own();
        for (var end = DateTime.Now.AddSeconds(10); DateTime.Now < end; Thread.Sleep(20))
        {
            if (condition()) return true;
            System.Windows.Forms.Application.DoEvents();
        }
        return false;
    }

    /// <summary>Redraws as the Redraw Network button does, the user confirming.</summary>
    static void Redraw(WaterProject project)
    {
        Drive(() => ModelModule.RedrawMapFromTwin(true, -1, false), Answer("Yes"));
        Assert.True(project.WaitFor("Map redraw completed."), project.Text);
    }

    [Fact]
    public void RedrawNetworkDrawsTheTwinIntoItsOwnGeodatabase()
    {
        var project = WaterProject.Opened();
        var map = TwinMap(project);

        Redraw(project);

        Assert.Equal(new[] { "P1", "P2" }, Ids(map, WaterAssetType.Pipe));
        Assert.Equal(new[] { "J1", "J2" }, Ids(map, WaterAssetType.Junction));
    }

    [Fact]
    public void TheAddNodeToolCreatesTheJunctionNamedInItsDialog()
    {
        var project = WaterProject.Opened();
        var map = TwinMap(project);
        Redraw(project);
        var at = MapPointBuilderEx.CreateMapPoint(50, 300, SpatialReferences.WebMercator);

        // As the tool hands on the point the user clicked.
        Drive(() => ModelModule.CreateAsset(AssetIDType.Junction, at), Click("frmCreateAsset", edit: f => SetText(f, "txtID", "WJ15")));

        Assert.True(Until(() => Ids(map, WaterAssetType.Junction).Contains("WJ15")));
        var junction = project.Model.Junctions.Single(j => j.AssetId == "WJ15");
        Assert.Equal((50.0, 300.0), (junction.X, junction.Y));
    }

    [Fact]
    public void TheAddLinkToolCreatesThePipeNamedInItsDialogBetweenItsNodes()
    {
        var project = WaterProject.Opened();
        var map = TwinMap(project);
        Redraw(project);
        var line = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(-100, 0), MapPointBuilderEx.CreateMapPoint(100, 0) }, SpatialReferences.WebMercator);

        // As the tool hands on the line drawn between the picked nodes.
        Drive(() => ModelModule.CreateAsset(AssetIDType.FeatureEdge, line, "R1", "J2"), Click("frmCreateAsset", edit: f => SetText(f, "txtID", "WP9")));

        Assert.True(Until(() => Ids(map, WaterAssetType.Pipe).Contains("WP9")));
        Assert.Equal(("R1", "J2"), project.Model.Pipes.Where(p => p.AssetId == "WP9").Select(p => (p.FromNodeId, p.ToNodeId)).Single());
    }

    [Fact]
    public void TheAddNodeToolOnAPipeSplitsItIntoTwoHalves()
    {
        var project = WaterProject.Opened();
        var map = TwinMap(project);
        Redraw(project);
        var at = MapPointBuilderEx.CreateMapPoint(40, 0, SpatialReferences.WebMercator);

        // The node dropped on P2 (J1 at 0,0 to J2 at 100,0); the user confirms the split.
        Drive(() => ModelModule.CreateAsset(AssetIDType.Junction, at), Click("frmConfirmation", "btnYes"), Click("frmCreateAsset", edit: f => SetText(f, "txtID", "WJ15")));

        Assert.True(Until(() => Ids(map, WaterAssetType.Pipe).Length == 3), string.Join(",", Ids(map, WaterAssetType.Pipe)));
        var shapes = QueuedTask.Run(() =>
        {
            using var rows = Layer(map, WaterAssetType.Pipe).Search();
            var found = new Dictionary<string, (double, double)[]>();
            while (rows.MoveNext()) found[(string)rows.Current["AssetID"]] = ((Polyline)((Feature)rows.Current).GetShape()).Points.Select(p => (p.X, p.Y)).ToArray();
            return found;
        }).Result;
        var added = project.Model.Pipes.Single(p => p.AssetId != "P1" && p.AssetId != "P2");
        Assert.Equal(new[] { (0.0, 0.0), (40.0, 0.0) }, shapes["P2"]);
        Assert.Equal(new[] { (40.0, 0.0), (100.0, 0.0) }, shapes[added.AssetId]);
        var p2 = project.Model.Pipes.Single(p => p.AssetId == "P2");
        Assert.Equal(("J1", "WJ15", 40f), (p2.FromNodeId, p2.ToNodeId, p2.Length));
        Assert.Equal(("WJ15", "J2", 60f), (added.FromNodeId, added.ToNodeId, added.Length));
    }

    [Fact]
    public void DeleteSelectionDeletesTheSelectedPipe()
    {
        var project = WaterProject.Opened();
        var map = TwinMap(project);
        Redraw(project);
        var pipes = Layer(map, WaterAssetType.Pipe);
        QueuedTask.Run(() => pipes.Select(new QueryFilter { WhereClause = "AssetID = 'P2'" })).Wait();

        // As the Delete Selection button calls it; the user confirms the pipe's deletion.
        Drive(ModelModule.DeleteModelFromSelection, Answer("Yes"));

        Assert.True(Until(() => Ids(map, WaterAssetType.Pipe).SequenceEqual(new[] { "P1" })));
        Assert.Equal(new[] { "P1" }, project.Model.Pipes.Select(p => p.AssetId));
    }
}
