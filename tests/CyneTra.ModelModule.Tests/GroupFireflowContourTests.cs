/*
 * Checks the group fire-flow minimum-pressure contour in a water project. Two junctions are
 * written into a new file geodatabase and shown as the mapped junction layer, and a saved group
 * result gives each junction a lowest pressure. Pressing the form's menu item must then leave a
 * Contour.tif raster on the active map whose edge pixels carry those two pressures.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Water;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>The group fire-flow form's contour of the groups' results, over the junction layer.</summary>
public class GroupFireflowContourTests
{
    [Fact]
    public void TheMinimumPressureContourInterpolatesEachHydrantsLowestPressure()
    {
        var project = WaterProject.Opened();
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).Wait();
        // The geodatabase sits in the project folder and is disposed once its layer is on the map.
        using (var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "assets.gdb")))))
        {
            var builder = new SchemaBuilder(gdb);
            // wJunction holds a 20-character ASSETID, a double NumValueField and point shapes in
            // Web Mercator.
            builder.Create(new FeatureClassDescription("wJunction", new[] { FieldDescription.CreateStringField("ASSETID", 20), new FieldDescription("NumValueField", FieldType.Double) }, new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
            Assert.True(builder.Build());
            using var junctions = gdb.OpenDataset<FeatureClass>("wJunction");
            // J1 at x 0 and J2 at x 100, both on y 0, so the contour runs left to right between
            // them.
            foreach (var (id, x) in new[] { ("J1", 0d), ("J2", 100d) })
            {
                using var buffer = junctions.CreateRowBuffer();
                (buffer["ASSETID"], buffer["SHAPE"]) = (id, MapPointBuilderEx.CreateMapPoint(x, 0, SpatialReferences.WebMercator));
                junctions.CreateRow(buffer).Dispose();
            }
            var map = MapFactory.Instance.CreateMap("Network");
            LayerFactory.Instance.CreateFeatureLayer(junctions, map, 0, "wJunction");
            ArcGIS.Desktop.Framework.FrameworkApplication.Panes.CreateMapPaneAsync(map).Wait();
        }
        (AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0).LayerName, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(0).IDField) = ("wJunction", "ASSETID");
        // One group fighting fire at J1 and J2 at once: J1 fell to 30 m, J2 to 50 m.
        GroupFFDemand.SaveData(new List<GroupFFDemand> { new() { No = 1, AssetId = "J1", AssetId2 = "J2",
            Result1 = new() { new() { ["Pressure"] = 30 } }, Result2 = new() { new() { ["Pressure"] = 50 } } } }, AssetService.GetInstance().GetModelGroupFFOutputPath("Base"));

        // Press the minimum-pressure contour item, then close the form as soon as the contour
        // layer exists or any message is published, so an error also ends the wait.
        Drive(ModelModule.RunGroupFF, On("frmGroupFireflow", f => Field<System.Windows.Forms.ToolStripMenuItem>(f, "mnuContourMinPress").PerformClick()),
            On("frmGroupFireflow", f => f.Close(), _ => MapView.Active.Map.FindLayers("Contour.tif", true).Any() || project.Messages.Any()));

        var contour = ((RasterLayer)MapView.Active.Map.FindLayers("Contour.tif", true).Single()).GetRaster();
        // The leftmost pixel, at J1's end, should read 30 and the rightmost, at J2's end, 50, each
        // rounded to two decimals before comparing.
        Assert.Equal((30d, 50d), (Math.Round((double)contour.GetPixelValue(0, 0, 0), 2), Math.Round((double)contour.GetPixelValue(0, contour.GetWidth() - 1, 0), 2)));
    }
}
