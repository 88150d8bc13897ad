/*
 * Drives the CSV export dialog against a small water model and checks the files it writes. The
 * test fills the model service with two junctions and one pipe that carry output values and leaves
 * every other asset list empty. It then sets the location on the modal form and clicks OK. Finally
 * it reads back one CSV per asset type and checks the remembered export location, resetting the
 * shared singletons even if an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Xunit;

namespace CyneTra.AssetModule.Tests;

[Collection("AssetModule")]
public class CsvExportTests
{
    [Fact]
    public void ExportWritesOneCsvFilePerAssetListWithTheModelOutput()
    {
        TestBootstrapper.Start();
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-csv-" + Guid.NewGuid().ToString("N"));
        string export = Path.Combine(folder, "export");
        Directory.CreateDirectory(export);
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = folder, AssetCategory = AssetCategory.Water };
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        ModelService.GetInstance().ModelInfo = new WaterModelInfo
        {
            Junctions = new() { new Junction { AssetId = "J1", Output = new() { new() { ["Pressure"] = 42.5f } } }, new Junction { AssetId = "J2" } },
            Pipes = new() { new Pipe { AssetId = "P1", FromNodeId = "J1", ToNodeId = "J2", Output = new() { new() { ["Flow"] = 3.25f } } } },
            Tanks = new(), Reservoirs = new(), Pumps = new(), Valves = new()
        };
        try
        {
            HydraulicTests.RunModal(CommonUtl.LaunchCSVFileExport, forms =>
            {
                var form = forms.OfType<frmExportCSVFiles>().SingleOrDefault();
                if (form == null) return false;
                form.Controls.Find("txtLocation", true).Single().Text = export;
                ((Button)form.Controls.Find("okButton", true).Single()).PerformClick();
                // The close is queued rather than called so that it runs after the OK click's
                // handling has returned.
                form.BeginInvoke(new Action(form.Close));
                return true;
            });

            // The chosen folder is saved back to AssetRegInfo as the export location.
            Assert.Equal(export, service.AssetRegInfo.CSVExportLocation);
            string[] junctions = File.ReadAllLines(Path.Combine(export, "Junction.csv"));
            // Columns are looked up by header name, so the test does not depend on where Pressure
            // or Flow falls in the column order.
            int pressure = Array.IndexOf(junctions[0].Split(','), "Pressure");
            Assert.Equal(new[] { "J1", "J2" }, junctions.Skip(1).Select(l => l.Split(',')[0]));
            Assert.Equal("42.5", junctions[1].Split(',')[pressure]);
            string[] pipes = File.ReadAllLines(Path.Combine(export, "Pipe.csv"));
            Assert.Equal("3.25", pipes[1].Split(',')[Array.IndexOf(pipes[0].Split(','), "Flow")]);
            // Two lines means one header line and the single pipe P1.
            Assert.Equal(2, pipes.Length);
            // An empty asset list still gets a file, which holds only its header line.
            Assert.Single(File.ReadAllLines(Path.Combine(export, "Valve.csv")));
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }
}
