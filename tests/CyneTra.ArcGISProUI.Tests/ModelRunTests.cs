using System;
using System.IO;
using System.Linq;
using CyneTra.Application;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

/// <summary>
/// The model run from the ribbon, on a small sewer network of the test's own, in the sewer half of
/// the project that the category combo switches to (a user signed in by the test's own call).
/// </summary>
[Collection("AddIn")]
public class ModelRunTests
{
    const string Sewer = @"[OPTIONS]
FLOW_UNITS CFS
START_DATE 01/01/2020
START_TIME 00:00:00
END_DATE 01/01/2020
END_TIME 02:00:00
REPORT_STEP 01:00:00

[RAINGAGES]
RG1 INTENSITY 1:00 1.0 TIMESERIES TS1

[SUBCATCHMENTS]
S1 RG1 MH1 5 50 500 0.5 0

[SUBAREAS]
S1 0.01 0.1 0.05 0.05 25 OUTLET

[INFILTRATION]
S1 3.0 0.5 4 7 0

[JUNCTIONS]
MH1 100 5 0 0 0
MH2 98 5 0 0 0
MH3 96 5 0 0 0

[OUTFALLS]
OF1 94 FREE NO

[CONDUITS]
C1 MH1 MH2 400 0.013 0 0 0 0
C2 MH2 MH3 400 0.013 0 0 0 0
C3 MH3 OF1 400 0.013 0 0 0 0

[XSECTIONS]
C1 CIRCULAR 1 0 0 0 1
C2 CIRCULAR 1 0 0 0 1
C3 CIRCULAR 1 0 0 0 1

[TIMESERIES]
TS1 0:00 0.5
TS1 1:00 0.0

[COORDINATES]
MH1 0 0
MH2 100 0
MH3 200 0
OF1 300 0

[Polygons]
S1 0 10
S1 50 10
S1 50 60

[SYMBOLS]
RG1 0 100
";

    [Fact]
    public void TheRunButtonRunsTheSewerModel()
    {
        AddInStart.OpenProject();
        var shown = AddInStart.Listen();
        var combo = AddInStart.PlugIn<ArcGIS.Desktop.Framework.Contracts.ComboBox>("ComboAssetCategory");
        var app = AppService.GetInstance().AppInfo;
        app.LoginUser = new CyneTra.Core.License.User { LicenseCheckOutDetails = { new() { ProductId = CyneTra.Core.License.ProductType.Sewer, ExpirationDateTime = DateTime.Now.AddHours(1) } } };
        try
        {
            combo.SelectedItem = combo.ItemCollection.Single(item => item.Text == "Sewer");
            // The sewer twin as an import leaves it: the project's input file and the model read from it.
            string inp = AssetService.GetInstance().GetModelPath("Base");
            File.WriteAllText(inp, Sewer);
            string error = "";
            ModelService.GetInstance().SWMMModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(inp, ref error);

            // The progress window stays open; the run ends with its status box, closed as it is
            // seen (or with a failure message).
            bool Failed() { lock (shown) return shown.Contains("Run failed."); }
            var seen = AddInStart.Click("ButtonsModelRun", form => form.GetType().Name == "frmCreateProgressStatus");
            Assert.True(AddInStart.Until(() => seen.Contains("MessageBoxForm: Run Status") || Failed()
                || AddInStart.Closing(() => { }).Contains("MessageBoxForm: Run Status")));
            AddInStart.Until(() => ModelService.GetInstance().ProgressStatusInfo == null);

            string report = File.ReadAllText(Path.ChangeExtension(inp, ".rpt"));
            Assert.Contains("Subcatchments ......... 1", report);
            Assert.Contains("Nodes ................. 4", report);
            Assert.Contains("Links ................. 3", report);
            Assert.True(File.Exists(Path.ChangeExtension(inp, ".out")));
            Assert.False(Failed());
        }
        finally
        {
            app.LoginUser = null;
            combo.SelectedItem = combo.ItemCollection.Single(item => item.Text == "Water");
        }
    }
}
