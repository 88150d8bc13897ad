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
/// Unidirectional flushing on a twin R1 - P1 - J1 - P2 - J2 (R1 at -100,0, J1 at 0,0) made by Twin Builder
/// from an .inp on a Web Mercator map, with hydrant H1 (-50,2) in the hydrant layer "Hydrants" (Web Mercator)
/// the flushing options name: zone ZA's sequence S1 flushes from H1, a user signed in with Water Pro.
/// </summary>
[Collection("AddIn")]
public class FlushingSequenceTests
{
    const string Network = "[JUNCTIONS]\n J1 10 5\n J2 12 3\n[RESERVOIRS]\n R1 60\n[PIPES]\n P1 R1 J1 1000 300 100\n P2 J1 J2 500 200 100\n"
        + "[TIMES]\n Duration 0:00\n[OPTIONS]\n Units LPS\n[COORDINATES]\n J1 0 0\n J2 100 0\n R1 -100 0\n[END]\n";

    /// <summary>
    /// H1 (-50,2) and H2 (-75,2) both on P1: the run's model cuts P1 at H1, then cuts the piece from
    /// R1, which is P1 itself, at H2, so P1 ends at H2's junction.
    /// </summary>
    [Fact]
    public void ASecondHydrantOnTheSamePipeCutsThePieceItLiesOn()
    {
        try
        {
            OpenTwin("udf2.gdb", ("H1", -50d), ("H2", -75d));
            var service = AssetService.GetInstance();
            var zone = new UDFZoneInfo { Name = "ZA" };
            zone.AddSequence(new UDFSequenceInfo { Name = "S1", PrimaryHydrant = "H1", SecondaryHydrant = "H2", FlushPipes = new() { "P1" } });
            AddInStart.Click("ButtonsAssetAbout");
            var sequence = zone.Sequences.Single();
            System.Threading.Tasks.Task<bool> run = null;
            Assert.True(AddInStart.Until(() => (run ??= AssetModule.UDFUtl.RunSequenceAsync(zone, sequence, new UDFAssetModelInfo())).IsCompleted));
            Assert.True(run.Result, sequence.Message);

            var pipes = File.ReadLines(Path.Combine(service.GetUDFDataPath(true), "UDFModel.inp")).SkipWhile(l => !l.StartsWith("[PIPES]")).Skip(1).TakeWhile(l => !l.StartsWith("["))
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).Where(t => t.Length > 2 && !t[0].StartsWith(";")).ToDictionary(t => t[0], t => t[1] + "-" + t[2]);
            Assert.Equal(("R1-CONNECT_H2", "CONNECT_H1-J1"), (pipes["P1"], pipes["P1_PART2"]));
        }
        finally { RemoveTwin(); }
    }

    [Fact]
    public void TheSequencesRunFindsTheHydrantsPipeAndHydrantAttributesListsIt()
    {
        try
        {
            OpenTwin("udf.gdb", ("H1", -50d));
            var service = AssetService.GetInstance();
            var zone = new UDFZoneInfo { Name = "ZA" };
            zone.AddSequence(new UDFSequenceInfo { Name = "S1", PrimaryHydrant = "H1", FlushPipes = new() { "P1" } });
            Assert.True(service.SaveUDFZoneInfoToDB(zone));
            AddInStart.Click("ButtonsAssetAbout");
            // What the Sequence Editor's Run does for ZA's S1: the run, the sequence's map, the hydrants saved.
            var sequence = zone.Sequences.Single();
            var hydrants = service.GetUDFAssetModelInfo() ?? new UDFAssetModelInfo();
            System.Threading.Tasks.Task<bool> run = null;
            Assert.True(AddInStart.Until(() => (run ??= AssetModule.UDFUtl.RunSequenceAsync(zone, sequence, hydrants)).IsCompleted));
            Assert.True(run.Result, sequence.Message);
            Assert.Equal("P1", sequence.HydrantPipe);
            Assert.NotNull(sequence.HydrantParameters);
            System.Threading.Tasks.Task drawn = null;
            Assert.True(AddInStart.Until(() => (drawn ??= AssetModule.UDFUtl.PopulateSequenceGISData(zone, sequence, true)).IsCompleted));
            Assert.Null(drawn.Exception);
            Assert.True(hydrants.Dirty);
            service.SaveUDFAssetModelInfo(hydrants);
            Assert.Equal("P1", service.GetUDFAssetModelInfo().Hydrants["H1"].PipeID);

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
        finally { RemoveTwin(); }
    }

    /// <summary>
    /// The twin as Twin Builder makes it from the .inp on a new Web Mercator map (its Model.gdb keeps the
    /// shapes without a spatial reference), the hydrants in a "Hydrants" layer of a new geodatabase of the
    /// project, and a user signed in with Water Pro.
    /// </summary>
    static void OpenTwin(string gdbName, params (string Id, double X)[] hydrants)
    {
        string folder = AddInStart.OpenProject();
        File.WriteAllText(Path.Combine(folder, "udf.inp"), Network);
        AppService.GetInstance().AppInfo.LoginUser = new CyneTra.Core.License.User { LicenseCheckOutDetails = { new() { ProductId = CyneTra.Core.License.ProductType.WaterPro, ExpirationDateTime = DateTime.Now.AddDays(1) } } };
        var map = MapFactory.Instance.CreateMap("Flushing");
        map.SetSpatialReference(SpatialReferences.WebMercator);
        AddInStart.Closing(() => FrameworkApplication.Panes.CreateMapPaneAsync(map).GetAwaiter().GetResult());
        var command = new ModelModule.TwinBuilderInpImportCommand();
        using (var prepared = command.Prepare(new ModelModule.TwinBuilderInpImportPreparationRequest
        {
            SourcePath = Path.Combine(folder, "udf.inp"), ProjectProfile = ModelModule.TwinBuilderProjectProfile.Resolve(CyneTra.Core.Common.AssetCategory.Water),
            SpatialReference = map.SpatialReference, TargetMap = map, TargetMapIdentity = "runtime:" + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(map), ExistingTwinPolicy = "unset"
        }, command.CaptureSourceAsync(Path.Combine(folder, "udf.inp")).Result))
        {
            command.BeginAsync(prepared).Wait();
            command.RecordImportStarted(prepared);
            var built = command.CompleteAsync(prepared, new CyneTra.Core.Info.ProgressStatusInfo("Import") { Worker = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true } }, null).Result;
            Assert.True(built.Status == "completed", built.Message);
        }
        using (var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(folder, gdbName)))))
        {
            var builder = new SchemaBuilder(gdb);
            builder.Create(new FeatureClassDescription("Hydrants", new[] { FieldDescription.CreateStringField("HydrantID", 20) }, new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
            Assert.True(builder.Build());
            using (var fc = gdb.OpenDataset<FeatureClass>("Hydrants"))
                foreach (var (id, x) in hydrants)
                    using (var buffer = fc.CreateRowBuffer())
                    {
                        buffer["HydrantID"] = id;
                        buffer["SHAPE"] = MapPointBuilderEx.CreateMapPoint(x, 2, SpatialReferences.WebMercator);
                        fc.CreateRow(buffer).Dispose();
                    }
            LayerFactory.Instance.CreateFeatureLayer(gdb.OpenDataset<FeatureClass>("Hydrants"), map, 0, "Hydrants");
        }
        AssetService.GetInstance().AssetRegInfo.UDFOptions = new UDFOptions { HydrantLayer = "Hydrants", HydrantIDFld = "HydrantID" };
    }

    /// <summary>The run's other tests share the project: the twin goes again, as does its layer mapping.</summary>
    static void RemoveTwin()
    {
        AppService.GetInstance().AppInfo.LoginUser = null;
        ModelService.GetInstance().ModelInfo = null;
        AssetService.GetInstance().AssetRegInfo.WaterMappingInfo = new CyneTra.Core.Info.AssetRegInfo().WaterMappingInfo;
        string twin = ProjectService.GetInstance().GetProjectFolder(true);
        SchemaBuilder.DeleteGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(twin, "Model.gdb"))));
        foreach (string made in Directory.GetFiles(twin, "Base.*")) File.Delete(made);
        AddInStart.Click("ButtonsAssetAbout");
    }
}
