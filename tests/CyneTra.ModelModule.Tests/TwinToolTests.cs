/*
 * Tests two tools that build the model twin from map data. The first test makes a file geodatabase
 * with one polyline feature and shows it in a new map pane. It maps the pipe asset type to that
 * layer and runs the geometry calculation through its dialog. It then checks the length stored on
 * the model pipe. The second test updates the sewer twin from conduit and manhole layers, and
 * checks the default conduit size given when the layer has no diameter field.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The Data Explorer's twin building tools that read the map: the small water or sewer project
/// opened in the host with its pipe layer.
/// </summary>
public class TwinToolTests
{
    [Fact]
    public void CalculateGeometryGivesThePipeTheScaledLengthOfItsShape()
    {
        var project = WaterProject.Opened();
        // Runs once on the host's queued worker thread to clear its synchronization context, so
        // later continuations on that thread are not posted back to a context.
        QueuedTask.Run(() => SynchronizationContext.SetSynchronizationContext(null)).Wait();
        // An empty project file must exist at this path before the host can open it as the current
        // project.
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).Wait();
        var sr = SpatialReferences.WebMercator;
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "gis.gdb"))));
        var schema = new SchemaBuilder(gdb);
        schema.Create(new FeatureClassDescription("Mains", new[] { FieldDescription.CreateStringField("ASSETID", 20) }, new ShapeDescription(GeometryType.Polyline, sr)));
        Assert.True(schema.Build());
        var mains = gdb.OpenDataset<FeatureClass>("Mains");
        using (var buffer = mains.CreateRowBuffer())
        {
            buffer["ASSETID"] = "P2";
            // The segment runs from (0,0) to (300,400), so its shape length is 500 map units. With
            // the length factor of 2 entered below, the pipe should get 1000.
            buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(0, 0, sr), MapPointBuilderEx.CreateMapPoint(300, 400, sr) }, sr);
            mains.CreateRow(buffer).Dispose();
        }
        var map = MapFactory.Instance.CreateMap("Network");
        LayerFactory.Instance.CreateFeatureLayer(mains, map, 0, "Mains");
        PaneExtensions.CreateMapPaneAsync(ArcGIS.Desktop.Framework.FrameworkApplication.Panes, map).Wait();
        // The tool finds the pipe layer through this mapping: it reads the layer named Mains and
        // matches features to model pipes by the ASSETID value, here P2.
        var pipes = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)WaterAssetType.Pipe);
        (pipes.LayerName, pipes.IDField) = ("Mains", "ASSETID");

        // The edit runs before the click, so the length factor of 2 is in the text box when
        // btnCalculate is pressed.
        Drive(ModelModule.LuanchCalculateGeometry, Click("frmCalculateGeometry", "btnCalculate", f => SetText(f, "txtLengthFactor", "2")));

        // project.Text is the failure message, so a failed wait shows what the project had logged.
        Assert.True(project.WaitFor("Pipe length has been populated."), project.Text);
        Assert.Equal(1000f, project.Model.Pipes.Single(p => p.AssetId == "P2").Length);
    }

    [Fact]
    public async Task UpdatingTheSewerTwinFromThePipeLayerGivesAConduitWithoutADiameterSixInches()
    {
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        ModelToolTests.ShowLayers(project, new string[0], ("Conduits", "C1", new[] { 0.0, 100.0 }, new double[0]), ("Manholes", "MH1", new[] { 0.0 }, new double[0]));
        ModelToolTests.MapLayer((int)SewerAssetType.Conduit, "Conduits");
        ModelToolTests.MapLayer((int)SewerAssetType.Manhole, "Manholes");

        // The update returns true when it finishes. The null argument is the only input given to
        // it here.
        Assert.True(await ModelModule.UpdateSWMMModelFromPipeLayerAsync(null), project.Text);

        // The layer has no diameter field; the twin's conduit sizes are in feet.
        Assert.Equal(0.5, ModelService.GetInstance().SWMMModelInfo.Conduits.Single(c => c.AssetId == "C1").XSection.G1);
    }
}
