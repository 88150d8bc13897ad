using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.UDF;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.ArcGISProUI.Tests;

/// <summary>
/// Unidirectional flushing on a twin R1 - P1 - J1 - P2 - J2 (J1 at 0,0, J2 at 100,0) whose mains
/// are drawn in "wPressurizedMain", with hydrant H1 (50,2) in the hydrant layer "Hydrants" the
/// flushing options name: zone ZA's sequence S1 flushes from H1, a user signed in with Water Pro.
/// </summary>
[Collection("AddIn")]
public class FlushingSequenceTests
{
    const string Network = "[JUNCTIONS]\n J1 10 5\n J2 12 3\n[RESERVOIRS]\n R1 60\n[PIPES]\n P1 R1 J1 1000 300 100\n P2 J1 J2 500 200 100\n"
        + "[TIMES]\n Duration 0:00\n[OPTIONS]\n Units LPS\n[COORDINATES]\n J1 0 0\n J2 100 0\n R1 -100 0\n[END]\n";

    private static MapPoint Point(double x, double y) => MapPointBuilderEx.CreateMapPoint(x, y, SpatialReferences.WebMercator);

    [Fact]
    public void TheSequencesRunFindsTheHydrantsPipeAndHydrantAttributesListsIt()
    {
        string folder = AddInStart.OpenProject();
        File.WriteAllText(Path.Combine(folder, "udf.inp"), Network);
        Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(folder, "udf.inp")));
        using (var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(folder, "udf.gdb")))))
        {
            var builder = new SchemaBuilder(gdb);
            builder.Create(new FeatureClassDescription("wPressurizedMain", new[] { FieldDescription.CreateStringField("FacilityID", 20) }, new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
            builder.Create(new FeatureClassDescription("Hydrants", new[] { FieldDescription.CreateStringField("FacilityID", 20) }, new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
            Assert.True(builder.Build());
            void Add(string featureClass, Geometry shape, string id)
            {
                using var fc = gdb.OpenDataset<FeatureClass>(featureClass);
                using var buffer = fc.CreateRowBuffer();
                buffer["FacilityID"] = id;
                buffer["SHAPE"] = shape;
                fc.CreateRow(buffer).Dispose();
            }
            Add("wPressurizedMain", PolylineBuilderEx.CreatePolyline(new[] { Point(-100, 0), Point(0, 0) }, SpatialReferences.WebMercator), "P1");
            Add("wPressurizedMain", PolylineBuilderEx.CreatePolyline(new[] { Point(0, 0), Point(100, 0) }, SpatialReferences.WebMercator), "P2");
            Add("Hydrants", Point(50, 2), "H1");
            var map = MapFactory.Instance.CreateMap("Flushing");
            foreach (string layer in new[] { "wPressurizedMain", "Hydrants" })
                LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>(layer), map, 0, layer);
            AddInStart.Closing(() => FrameworkApplication.Panes.CreateMapPaneAsync(map).GetAwaiter().GetResult());
        }
        var service = AssetService.GetInstance();
        service.AssetRegInfo.UDFOptions = new UDFOptions { HydrantLayer = "Hydrants", HydrantIDFld = "FacilityID" };
        var zone = new UDFZoneInfo { Name = "ZA" };
        zone.AddSequence(new UDFSequenceInfo { Name = "S1", PrimaryHydrant = "H1", FlushPipes = new() { "P2" } });
        Assert.True(service.SaveUDFZoneInfoToDB(zone));
        var app = AppService.GetInstance().AppInfo;
        app.LoginUser = new CyneTra.Core.License.User { LicenseCheckOutDetails = { new() { ProductId = CyneTra.Core.License.ProductType.WaterPro, ExpirationDateTime = DateTime.Now.AddDays(1) } } };
        try
        {
            AddInStart.Click("ButtonsAssetAbout");
            // What the Sequence Editor's Run does for ZA's S1: the run, the sequence's map, the hydrants saved.
            var sequence = zone.Sequences.Single();
            var hydrants = service.GetUDFAssetModelInfo() ?? new UDFAssetModelInfo();
            System.Threading.Tasks.Task<bool> run = null;
            Assert.True(AddInStart.Until(() => (run ??= AssetModule.UDFUtl.RunSequenceAsync(zone, sequence, hydrants)).IsCompleted));
            Assert.True(run.Result, sequence.Message);
            Assert.Equal("P2", sequence.HydrantPipe);
            Assert.NotNull(sequence.HydrantParameters);
            System.Threading.Tasks.Task map = null;
            Assert.True(AddInStart.Until(() => (map ??= AssetModule.UDFUtl.PopulateSequenceGISData(zone, sequence, true)).IsCompleted));
            Assert.Null(map.Exception);
            Assert.True(hydrants.Dirty);
            service.SaveUDFAssetModelInfo(hydrants);
            Assert.Equal("P2", service.GetUDFAssetModelInfo().Hydrants["H1"].PipeID);

            string listed = null;
            AddInStart.Click("ButtonsUDFHydrantAttribute", form =>
            {
                if (form.Name != "frmHydrantAttributes") return false;
                listed = string.Join(",", ((IEnumerable<UDFHydrant>)form.Controls.Find("gridReport", true).OfType<DevExpress.XtraGrid.GridControl>().Single().DataSource).Select(h => h.AssetId));
                form.Close();
                return true;
            });
            Assert.Equal("H1", listed);
        }
        finally
        {
            app.LoginUser = null;
            ModelService.GetInstance().ModelInfo = null;
            AddInStart.Click("ButtonsAssetAbout");
        }
    }
}
