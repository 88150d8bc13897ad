/*
 * Drives the sewer map display, the outage, valve prioritization, valve criticality and fireflow
 * capacity forms from their ModelModule entries. Dialogs.Drive runs each entry and applies one
 * step per form, matched by form name. A step may end with a predicate that must hold before it
 * acts or before the run finishes. Setup goes through the AssetService and ModelService instances
 * shared with the forms, and results are read back from the same services, from private form
 * fields, or from map layers.
 */
using System.Windows.Forms;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The sewer map display and the reports, summaries and libraries the ModelModule's forms open,
/// each reached from its ModelModule entry on the test's small networks.
/// </summary>
public class ReportMapFormTests
{
    /// <summary>
    /// Opens the sewer category on the test's sewer network, which has junction MH1 and conduit C1.
    /// </summary>
    static WaterProject Sewer() => WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);

    [Fact]
    public void TheSewerMapDisplayShowsTheChosenJunctionFieldOnAnOutputLayer()
    {
        var project = Sewer();
        // Puts a Junctions layer with MH1 and a Conduits layer with C1 on the project's map.
        var map = ModelToolTests.ShowLayers(project, new string[0], ("Junctions", "MH1", new[] { 0.0 }, new double[0]), ("Conduits", "C1", new[] { 0.0, 100 }, new double[0]));
        // Maps the junction and conduit asset types to these layer names so the map display can
        // find the source layers.
        ModelToolTests.MapLayer((int)SewerAssetType.Junction, "Junctions");
        ModelToolTests.MapLayer((int)SewerAssetType.Conduit, "Conduits");
        // Only the node field is set, so only a junction output layer is expected.
        AssetService.GetInstance().AssetRegInfo.MapDisplayInfo = new MapDisplayInfo { NodeField = "Elevation", LinkField = "" };

        // The run ends once a "Junctions Output" layer appears anywhere on the map, including
        // inside group layers.
        Drive(ModelModule.LuanchMapDisplay, Click("frmSWMMCreateMap", "btnCreateMap"), forms => map.FindLayers("Junctions Output", true).Any());

        var output = map.FindLayers("Junctions Output", true).OfType<FeatureLayer>().Single();
        // The layer search runs on QueuedTask, the ArcGIS Pro worker thread, and .Result blocks
        // until the values are read.
        var shown = QueuedTask.Run(() =>
        {
            using var rows = output.Search();
            var values = new Dictionary<string, double>();
            while (rows.MoveNext()) values[(string)rows.Current["AssetID"]] = Convert.ToDouble(rows.Current["Elevation"]);
            return values;
        }).Result;
        // The 100 is MH1's elevation as the sewer network gives it.
        Assert.Equal(new Dictionary<string, double> { ["MH1"] = 100 }, shown);
    }

    [Fact]
    public void TheSewerMapDisplaysSettingsAreSavedAsANamedMap()
    {
        Sewer();
        AssetService.GetInstance().AssetRegInfo.MapDisplayInfo = new MapDisplayInfo { NodeField = "", LinkField = "" };

        // The third node field entry is RimElv, as the asserts below show. Save is queued with
        // BeginInvoke so the name dialog opens after this step returns, where the next step can
        // fill it in.
        Drive(ModelModule.LuanchMapDisplay,
            On("frmSWMMCreateMap", f => { Field<ComboBox>(f, "cmbNodeField").SelectedIndex = 2; f.BeginInvoke(new Action(() => Press(f, "btnSave"))); }),
            Click("frmCreateSavedMap", "okButton", f => SetText(f, "cmbName", "Rims")));

        // The saved map is a JSON file named after the name typed into the dialog, stored in the
        // saved-map folder.
        var saved = File.ReadAllText(Path.Combine(AssetService.GetInstance().GetSavedMapPath(false), "Rims.json"));
        Assert.Matches("\"NodeField\":\\s*\"RimElv\"", saved);
        Assert.Equal("RimElv", AssetService.GetInstance().AssetRegInfo.MapDisplayInfo.NodeField);
    }

    [Fact]
    public void AStyleChosenInTheSymbologyLibraryIsSavedAndSetOnTheSewerMap()
    {
        Sewer();
        // Saves a node symbology named Manholes beforehand so the library form lists it.
        AssetService.GetInstance().Save2DModelInfoToDB(new SymbologyInfo(SymbologyType.Node) { Name = "Manholes" });
        string chosen = "";

        // The symbology button is queued with BeginInvoke so the library opens after this step
        // returns and the next step can handle it.
        Drive(ModelModule.LuanchMapDisplay,
            On("frmSWMMCreateMap", f => f.BeginInvoke(new Action(() => Press(f, "btnNodeSymbology")))),
            Click("frmSymbologyLibrary", "okButton", f =>
            {
                Field<ListBox>(f, "lstName").SelectedItem = "Manholes";
                // Checking node type 3 shows up as ApplyAssetType[3] on the saved style.
                Field<CheckBox>(f, "chkNodeType3").Checked = true;
            }),
            On("frmSWMMCreateMap", f => chosen = Field<ComboBox>(f, "cmbNodeSymbology").Text, f => Field<ComboBox>(f, "cmbNodeSymbology").Text != ""));

        Assert.Equal("Manholes", chosen);
        Assert.True(AssetService.GetInstance().GetSavedSymbologyInfo(SymbologyType.Node, "Manholes").ApplyAssetType[3]);
    }

    [Fact]
    public void AnOutageRunEndsWithTheSummaryOfTheNodesAndPumpsItCovered()
    {
        WaterProject.Opened();
        string summary = "";

        // The duration is set on the form's m_pOutageInfo before Run. The OK answer dismisses the
        // message box that comes between the run and the summary form.
        Drive(ModelModule.RunOutage, Click("frmOutage", "btnRun", f => Field<OutageInfo>(f, "m_pOutageInfo").Duration = 6), Answer("OK"),
            On("frmOutageSummary", f => summary = Field<RichTextBox>(f, "txtSummary").Text));

        Assert.Contains("Outage Duration: \t\t\t6 hrs", summary);
        // The two critical nodes and zero pumps come from the test's water network, with no other
        // input.
        Assert.Contains("Critical Nodes: \t\t\t\t2", summary);
        Assert.Contains("Pumps to Shutoff: \t\t\t0", summary);
    }

    /// <summary>The results a valve prioritization run leaves saved, with the export settings given.</summary>
    static ValvePrioritizationInfo Prioritized(GISExportSettings? export = null)
    {
        // Sets V1 with consequence 7 on P1, and V2 with consequence 2 on P2. Only P1 has a
        // customer count, which is 3.
        var info = new ValvePrioritizationInfo
        {
            ValveConsequences = new() { ["V1"] = new ValveConsequence { AssetID = "V1", ClosedPipe = "P1", Consequence = 7 }, ["V2"] = new ValveConsequence { AssetID = "V2", ClosedPipe = "P2", Consequence = 2 } },
            PipeConsequences = new() { ["P1"] = new PipeConsequence { AssetID = "P1", ConnectedCustomers = 3 } },
            GISExportSettings = export,
        };
        // Saving must succeed, or the report and export tests would read nothing.
        Assert.True(AssetService.GetInstance().SaveValvePrioritizationInfoToDB(info));
        return info;
    }

    [Fact]
    public void TheValvePrioritizationReportListsTheSavedValveAndPipeConsequences()
    {
        WaterProject.Opened();
        Prioritized();
        string[] valves = { }, pipes = { };

        // Report is queued with BeginInvoke so the report form opens after this step and the next
        // step can read it.
        Drive(ModelModule.RunValvePrioritization, On("frmValvePrioritization", f => f.BeginInvoke(new Action(() => Press(f, "btnReport")))),
            On("frmValvePrioritizationReport", f =>
            {
                // The grids are bound straight to the saved lists, and the lists keep the order
                // V1, V2.
                valves = ((List<ValveConsequence>)Field<DevExpress.XtraGrid.GridControl>(f, "gridValve").DataSource).Select(v => v.AssetID + ":" + v.Consequence).ToArray();
                pipes = ((List<PipeConsequence>)Field<DevExpress.XtraGrid.GridControl>(f, "gridPipe").DataSource).Select(p => p.AssetID + ":" + p.ConnectedCustomers).ToArray();
            }, f => Field<DevExpress.XtraGrid.GridControl>(f, "gridPipe").DataSource != null));

        Assert.Equal(new[] { "V1:7", "V2:2" }, valves);
        Assert.Equal(new[] { "P1:3" }, pipes);
    }

    [Fact]
    public void TheValveConsequencesAreExportedIntoTheMappedFieldOfTheValveLayer()
    {
        var project = WaterProject.Opened();
        var map = ModelToolTests.ShowLayers(project, new[] { "CONSEQ" }, ("Valves", "V1", new[] { 0.0 }, new[] { 0.0 }), ("Valves", "V2", new[] { 50.0 }, new[] { 0.0 }));
        // Valves are matched on ASSETID, and the Consequence field goes into CONSEQ. Because
        // ApplySelection is false, both valves are exported, which gives the count of 2.
        Prioritized(new GISExportSettings { Table = "Valves", IDField = "ASSETID", ApplySelection = false, FieldMappings = new() { ["Consequence"] = "CONSEQ" } });

        // The run ends when the export's message appears among the project messages.
        Drive(ModelModule.RunValvePrioritization, On("frmValvePrioritization", f => f.BeginInvoke(new Action(() => Press(f, "btnExport")))),
            Click("frmExportToGIS", "okButton"), forms => project.Messages.Any(m => m.Description.StartsWith("Total exported records")));

        Assert.Contains(project.Messages, m => m.Description == "Total exported records: 2");
        var exported = QueuedTask.Run(() =>
        {
            using var rows = map.FindLayers("Valves").OfType<FeatureLayer>().Single().Search();
            var values = new Dictionary<string, double>();
            while (rows.MoveNext()) values[(string)rows.Current["ASSETID"]] = Convert.ToDouble(rows.Current["CONSEQ"]);
            return values;
        }).Result;
        Assert.Equal(new Dictionary<string, double> { ["V1"] = 7, ["V2"] = 2 }, exported);
    }

    [Fact]
    public void TheAffectedCustomersOfTheFocusedAreaAreCountedByCategory()
    {
        WaterProject.Opened();
        // Builds a customer count of one type from a list of customer IDs.
        CustomerCount Customers(string type, params string[] ids) => new CustomerCount { CustomerType = type, Customers = ids.ToList() };
        AssetService.GetInstance().SaveValveCriticalityInfoToDB(new ValveCriticalityInfo
        {
            PoundInfos = new() { new PoundInfo { PoundID = "1", CatCustomers = new() { ["Residential"] = Customers("Residential", "C1", "C2") }, LowPressureCustomers = new() { ["Hospital"] = Customers("Hospital", "H1") } } },
        });
        string[] tabs = { };

        Drive(ModelModule.RunValveCriticalityReport, On("frmValveCriticalityReport", f => f.BeginInvoke(new Action(() => Press(f, "btnAffected")))),
            On("frmAffectedCustomers", f => tabs = Field<TabControl>(f, "tabControl1").TabPages.Cast<TabPage>().Select(t => t.Text).ToArray()));

        // Each tab caption carries the count of its customers: C1 and C2 make 2, and H1 makes 1.
        Assert.Equal(new[] { "Isolated Customers (2)", "Low Pressure Customers (1)" }, tabs);
    }

    [Fact]
    public void TheAffectedCustomersOfAValvesAreasAddUpPerCategory()
    {
        // The customer type is left unset here. The category comes from the dictionary key, as the
        // asserts show.
        CustomerCount Customers(params string[] ids) => new CustomerCount { Customers = ids.ToList() };
        var info = new ValveCriticalityInfo { PoundInfos = new() {
            new PoundInfo { PoundID = "1", CatCustomers = new() { ["Residential"] = Customers("C1", "C2") }, LowPressureCustomers = new() { ["Hospital"] = Customers("H1") } },
            new PoundInfo { PoundID = "2", CatCustomers = new() { ["Residential"] = Customers("C3") }, LowPressureCustomers = new() { ["Hospital"] = Customers("H2") } } } };
        // A valve that bounds areas 1 and 2 shows its areas as "1, 2".
        Assert.Equal(new[] { ("Residential", 3) }, info.GetCategorizedCustomers("1, 2").Select(c => (c.CustomerType, c.Count)));
        Assert.Equal(new[] { ("Hospital", 2) }, info.GetLowPressureCustomers("1, 2").Select(c => (c.CustomerType, c.Count)));
    }

    /// <summary>The project with the hydrant curve a capacity curve run leaves on the model.</summary>
    static WaterProject CapacityCurve()
    {
        var project = WaterProject.Opened();
        // The curve falls from 60 at no flow to 40 at 100 and 10 at 200.
        project.Model.OptionFireflowCapacityCurve.FireflowCapacityCurve = new() { new CurvePoint { X = 0, Y = 60 }, new CurvePoint { X = 100, Y = 40 }, new CurvePoint { X = 200, Y = 10 } };
        return project;
    }

    [Fact]
    public void TheCapacityCurvesTableShowsItsPointsAsFlowAndPressure()
    {
        CapacityCurve();
        string[] captions = { };
        object? shown = null;

        // The table button is queued with BeginInvoke so the graph data form opens after this step
        // and the next step can read it.
        Drive(ModelModule.RunFFCapacityCurve, On("frmFireflowCapacityCurve", f => f.BeginInvoke(new Action(() => Press(f, "btnTable")))),
            On("frmGraphDataReport", f =>
            {
                shown = Field<DevExpress.XtraGrid.GridControl>(f, "gridControl1").DataSource;
                // Only the first word of each caption is kept, so any wording after it is ignored.
                captions = Field<DevExpress.XtraGrid.Views.Grid.GridView>(f, "gridView1").Columns.Cast<DevExpress.XtraGrid.Columns.GridColumn>().Select(c => c.Caption.Split(' ')[0]).ToArray();
            }));

        Assert.Equal(new[] { 60f, 40f, 10f }, Assert.IsType<List<CurvePoint>>(shown).Select(p => p.Y));
        Assert.Equal(new[] { "Flow", "Pressure" }, captions);
    }

    [Fact]
    public void TheHydrantCurveReportGivesTheFlowWhereTheCurveFallsToTheZonesMinimumPressure()
    {
        var project = CapacityCurve();
        project.Model.Junctions.Single(j => j.AssetId == "J2").FFZone = "North";
        // Zone North needs at least 20. Between the points (100, 40) and (200, 10) the pressure
        // drops by 0.3 per flow unit. Falling the 20 from 40 down to 20 takes 20 / 0.3 ≈ 66.67
        // more flow, so the flow is 100 + 66.67 = 166.67.
        AssetService.GetInstance().SaveFireflowZoneInfo(new FireflowZoneInfo { Name = "North", FireflowOption = new FireflowOption { MinPressure = 20 }, FireflowRecords = new() });
        var rows = new Dictionary<string, string>();

        // J2 is typed into cmbTargetPumpID, and the report button is queued so the summary form
        // opens after this step.
        Drive(ModelModule.RunFFCapacityCurve, On("frmFireflowCapacityCurve", f => { SetText(f, "cmbTargetPumpID", "J2"); f.BeginInvoke(new Action(() => Press(f, "btnReport"))); }),
            On("frmSummaryReport", f =>
            {
                // The summary rows are read through their Item and Value properties by reflection,
                // so the row type itself is not needed here.
                foreach (var row in (System.Collections.IList)Field<DevExpress.XtraGrid.GridControl>(f, "gridControl1").DataSource)
                    rows[(string)row.GetType().GetProperty("Item")!.GetValue(row)!] = (string)row.GetType().GetProperty("Value")!.GetValue(row)!;
            }));

        // From 40 at a flow of 100 to 10 at 200, the pressure reaches 20 at a flow of 166.67.
        Assert.Equal(("J2", "166.67"), (rows["Asset ID"], rows["Flow at minimum pressure"]));
    }
}
