using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Water;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>The contour map form, as the Data Explorer's contour map command opens it.</summary>
public class ContourFormTests
{
    [Fact]
    public void TheContourFormInterpolatesTheJunctionValuesOfTheFieldChosenIntoAContourLayer()
    {
        var project = WaterProject.Opened();
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).Wait();
        // The key the add-in gives the bare Site.aprx; its geodatabase is the one the host made with the project.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Site"));
        var gdbPath = new FileGeodatabaseConnectionPath(new Uri(ProjectService.GetInstance().GetProjectKey() + ".gdb"));
        var map = MapFactory.Instance.CreateMap("Network");
        ArcGIS.Desktop.Framework.FrameworkApplication.Panes.CreateMapPaneAsync(map).Wait();

        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.CreateContourMap }),
            Click("frmCreateContourMap", "btnCreateMap", f => Field<System.Windows.Forms.ComboBox>(f, "cmbNodeField").SelectedItem = "Elevation"),
            On("frmCreateContourMap", f => f.Close(), _ => map.FindLayers("Contour.tif", true).Any() || project.Text.Contains("Failed to create contour layer")));

        // The interpolated raster comes onto the map: J1 (0, 0) has elevation 10, J2 (100, 0) 12,
        // and the grid's first and last cells lie beside them.
        var contour = ((RasterLayer)map.FindLayers("Contour.tif", true).Single()).GetRaster();
        Assert.Equal((10d, 12d), (Math.Round((double)contour.GetPixelValue(0, 0, 0), 2), Math.Round((double)contour.GetPixelValue(0, contour.GetWidth() - 1, 0), 2)));
        Assert.Equal("Elevation", AssetService.GetInstance().AssetRegInfo.ContourMapField);
        // The points handed to it carry the junctions' elevations.
        using var gdb = new Geodatabase(gdbPath);
        using var rows = gdb.OpenDataset<FeatureClass>("DataPoints").Search();
        var values = new List<double>();
        while (rows.MoveNext()) values.Add(Convert.ToDouble(rows.Current["DataValue"]));
        Assert.Equal(new[] { 10d, 12d }, values);
    }
}
