/*
 * Drives each water analysis through its real form on a small test network. The shared Dialogs
 * helpers open an entry point, edit the form's controls or private fields, press buttons and
 * answer message boxes in the order given. Most tests then read the Base.inp the run wrote, or the
 * model or asset service state the run left behind. Several runs are chained, so that a later run
 * is checked against the state an earlier one left. A few tests start from the same published
 * command that a Data Explorer item sends, not from a ModelModule method.
 */
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The water analyses, each opened from its ModelModule entry on the test's small network; the
/// run buttons hand the engine stand-in the study the form was given.
/// </summary>
public class WaterAnalysisTests
{
    /// <summary>
    /// An EPANET-format network with one junction fed from a reservoir through pump PU1, which uses
    /// the single-point head curve C1. It gives the system curve form a pump to offer.
    /// </summary>
    const string PumpNetwork = @"[JUNCTIONS]
 J1  10  5
[RESERVOIRS]
 R1  5
[PUMPS]
 PU1  R1  J1  HEAD C1
[CURVES]
 C1  50  60
[COORDINATES]
 J1  0  0
 R1  -100  0
[END]
";

    /// <summary>
    /// The analyses write their sections into Base.inp in the project folder, so the tests match
    /// against this text.
    /// </summary>
    string Input(WaterProject project) => File.ReadAllText(Path.Combine(project.Folder, "Base.inp"));

    [Fact]
    public void AnOutageRunWritesTheOutageForAllPumpsAndJunctions()
    {
        var project = WaterProject.Opened();

        // MinPressure is set on the form's private OutageInfo before Run is pressed, so 25 is the
        // value written. The OK answer closes the message box that follows.
        Drive(ModelModule.RunOutage, Click("frmOutage", "btnRun", f => Field<OutageInfo>(f, "m_pOutageInfo").MinPressure = 25), Answer("OK"));

        // The pattern expects the [OUTAGE] section to start with an ALL row, then a second ALL row
        // that carries the minimum pressure of 25.
        Assert.Matches(@"\[OUTAGE\]\s+ALL\t0\t\S+\s+ALL\t25", Input(project));
    }

    [Fact]
    public void APipeBreakAnalysisWritesTheLeakOfTheBrokenPipeAndRefusesAnUnknownPipe()
    {
        var project = WaterProject.Opened();

        // As the Data Explorer's pipe break analysis item publishes it.
        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_PipeBreakAnalysis }), Click("frmBreakAnalysis", "btnRun", f => AddRow(f, new PipeBreakInfo { AssetID = "P9", Size = 2 })),
            Click("frmBreakAnalysis", "btnRun", f => Field<PipeBreakAnalysisInfo>(f, "m_pInfo").PipeBraks[0].AssetID = "P2"), Answer("OK"));

        Assert.Contains(project.Messages, m => m.Description == "Could not find pipe 'P9' in the model.");
        // Size 2 came from the row first added for P9. This shows the refused row stayed in the
        // form and was reused.
        Assert.Matches(@"\[EPSLEAK\]\s+P2\t2\t", Input(project));
    }

    [Fact]
    public void AnOutageRunAfterAValveCriticalityRunGoesOnToItsSummary()
    {
        var project = IsolationTwoDTests.Valved();
        // The sign-in is disposed at the end of the test, so it covers both runs.
        using var user = WaterProject.SignIn();
        AssetService.GetInstance().AssetRegInfo.IsolationValveIDFld = "ASSETID";

        // The report is closed first. The criticality form is closed through BeginInvoke, so the
        // close happens after the current callback returns. No answers the final question.
        Drive(ModelModule.RunValveCriticality, Click("frmValveCriticality", "btnRun"), On("frmValveCriticalityReport", f => f.Close()),
            On("frmValveCriticality", f => f.BeginInvoke(new Action(f.Close))), Answer("No"));
        // The outage run must reach its summary form after the valve run. The check below is that
        // no run failure was logged along the way.
        Drive(ModelModule.RunOutage, Click("frmOutage", "btnRun"), Answer("OK"), On("frmOutageSummary", f => f.Close()));

        Assert.DoesNotContain(project.Messages, m => m.Description == "Run failed.");
    }

    [Fact]
    public void AnOutageRunAfterAValvePrioritizationRunGoesOnToItsSummary()
    {
        var project = IsolationTwoDTests.Valved();
        AssetService.GetInstance().AssetRegInfo.IsolationValveIDFld = "ASSETID";

        // The same chain as the criticality test, but started from the published valve
        // prioritization command.
        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ValvePrioritization }), Click("frmValvePrioritization", "btnRun"),
            On("frmValvePrioritizationReport", f => f.Close()), On("frmValvePrioritization", f => f.BeginInvoke(new Action(f.Close))), Answer("No"));
        Drive(ModelModule.RunOutage, Click("frmOutage", "btnRun"), Answer("OK"), On("frmOutageSummary", f => f.Close()));

        Assert.DoesNotContain(project.Messages, m => m.Description == "Run failed.");
    }

    [Fact]
    public void AnEarthquakeRunWritesTheQuakeSection()
    {
        var project = WaterProject.Opened();

        // A magnitude of 6 is set on the form's private EarthquakeInfo before Run. The test only
        // checks that the section header was written.
        Drive(ModelModule.RunEarthquake, Click("frmEarthquake", "btnRun", f => Field<EarthquakeInfo>(f, "m_pInfo").Magnitude = 6), Answer("OK"));

        Assert.Contains("[EARTHQUAKE]", Input(project));
    }

    [Fact]
    public void SimultaneousFireFlowsAreCheckedAgainstTheJunctionsAndRun()
    {
        var project = WaterProject.Opened();

        // As the Data Explorer's simultaneous fire flow item publishes it.
        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_EPANETSimultaneousFireFlow }), Click("frmSimultaneousFireflow", "btnRun", f => AddRow(f, new SimuFFDemand { AssetId = "J9", Demand = 30 })),
            Click("frmSimultaneousFireflow", "btnRun", f => project.Model.SimuFFDmds[0].AssetId = "J2"), Answer("OK"));

        Assert.Contains(project.Messages, m => m.Description == "Could not find junction 'J9'.");
        // Single shows that the list holds exactly one row: the refused J9 row, renamed.
        Assert.Equal("J2", project.Model.SimuFFDmds.Single().AssetId);
    }

    [Fact]
    public void TheSystemCurveRunKeepsThePumpAndFlowRangeChosen()
    {
        var project = WaterProject.Opened(network: PumpNetwork);

        // The values typed here, 120 and 6, are read back below as MaxFlow 120f and MaxInterval 6.
        // PU1 is kept because it is the network's only pump.
        Drive(ModelModule.RunSystemCurve, Click("frmSystemCurve", "btnRun", f => { SetText(f, "txtMaxFlow", "120"); SetText(f, "txtIntervals", "6"); }), Answer("OK"));

        Assert.Equal(("PU1", 120f, 6), (project.Model.OptionSystemCurve.PumpID, project.Model.OptionSystemCurve.MaxFlow, project.Model.OptionSystemCurve.MaxInterval));
    }

    [Fact]
    public void TheFireFlowCapacityCurveRunKeepsTheJunctionAndIncrement()
    {
        var project = WaterProject.Opened();

        Drive(ModelModule.RunFFCapacityCurve, Click("frmFireflowCapacityCurve", "btnRun", f =>
        {
            SetText(f, "cmbTargetPumpID", "J2");
            // Choosing the increment option is stored as an IntervalMethod of false, and 25
            // becomes the Increment.
            Field<RadioButton>(f, "optIncrement").Checked = true;
            SetText(f, "txtIncrement", "25");
        }), Answer("OK"));

        Assert.Equal(("J2", false, 25f), (project.Model.OptionFireflowCapacityCurve.JunctionID, project.Model.OptionFireflowCapacityCurve.IntervalMethod, project.Model.OptionFireflowCapacityCurve.Increment));
    }

    [Fact]
    public void ANewFireFlowZoneIsNamedThenLoadedWithTheJunctionsAndSaved()
    {
        var project = WaterProject.Opened();

        // The new zone's name is entered first. Load fills the system safety form with junctions,
        // and OK saves the zone under that name.
        Drive(ModelModule.CreateNewFireflowZone, Click("frmCreateNewFireflowZone", edit: f => SetText(f, "txtName", "Zone B")),
            On("frmSystemSafety", f => { Press(f, "btnLoad"); Press(f, "btnOK"); }));

        // The saved zone holds both junctions of the default network, in order.
        Assert.Equal(new[] { "J1", "J2" }, AssetService.GetInstance().GetFireflowZoneInfo("Zone B").FireflowRecords.Select(r => r.AssetId));
    }

    [Fact]
    public void AFireFlowScenarioRunFromTheDataExplorerRatesItsHydrantsAndIsSaved()
    {
        var project = WaterProject.Opened();
        // The zone must be saved before the command is published, because the command only names
        // it by ID.
        AssetService.GetInstance().SaveFireflowZoneInfo(new FireflowZoneInfo { Name = "North", FireflowOption = new FireflowOption(),
            FireflowRecords = new List<FireflowRecord> { new FireflowRecord { AssetId = "J2", Demand = 20 } } });

        // As the Data Explorer's fire flow scenario item publishes it.
        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_DTSystemSafety, ID = "North" }),
            Click("frmSystemSafety", "btnRun"), On("frmSystemSafety", f => f.Close(), _ => project.WaitFor("Run was successful on Fire Flow Scenario 'North'.", 100)));

        // The engine stand-in's flows are zero, so the hydrant is at high risk.
        Assert.Equal("High Risk", AssetService.GetInstance().GetFireflowZoneInfo("North").FireflowRecords.Single().FireSaftyRating);
    }

    [Fact]
    public void TheFireFlowBatchRunsEveryCheckedZone()
    {
        var project = WaterProject.Opened();
        // Both zones get the same single record, so either zone's rating can be checked.
        foreach (string zone in new[] { "North", "South" })
            AssetService.GetInstance().SaveFireflowZoneInfo(new FireflowZoneInfo { Name = zone, FireflowOption = new FireflowOption(),
                FireflowRecords = new List<FireflowRecord> { new FireflowRecord { AssetId = "J2", Demand = 20 } } });

        // The batch is treated as finished once South reports success. North's success message is
        // checked separately below.
        Drive(ModelModule.BatchRunFireflow, Click("frmRunMultipleFFZones", "btnRunAll"), Answer("Yes"),
            On("frmRunMultipleFFZones", f => f.Close(), _ => project.WaitFor("Run was successful on Fire Flow Scenario 'South'.", 100)));

        Assert.Contains(project.Messages, m => m.Description == "Run was successful on Fire Flow Scenario 'North'.");
        // The engine stand-in's flows are zero, so the saved zone's hydrant is at high risk.
        Assert.Equal("High Risk", AssetService.GetInstance().GetFireflowZoneInfo("North").FireflowRecords.Single().FireSaftyRating);
    }

    [Fact]
    public void TheGroupFireFlowFormSavesTheGroupsLeftWhenClosed()
    {
        var project = WaterProject.Opened();
        // Group fire-flow data for the Base model is kept in this file. The form loads it on open
        // and saves to it on close.
        string file = AssetService.GetInstance().GetModelGroupFFOutputPath("Base");
        GroupFFDemand.SaveData(new List<GroupFFDemand> { new() { No = 1, AssetId = "J1", AssetId2 = "J2" }, new() { No = 2, AssetId = "J2", AssetId2 = "J1" } }, file);

        // Delete removes one group before the form closes. The Yes answer confirms saving, which
        // leaves group 2, as checked below.
        Drive(ModelModule.RunGroupFF, On("frmGroupFireflow", f => { Press(f, "btnDelete"); f.BeginInvoke(new Action(f.Close)); }), Answer("Yes"));

        Assert.Equal(new[] { 2 }, GroupFFDemand.ReadData(file).Select(g => g.No));
    }

    [Fact]
    public void AfterAPipeCriticalityRunBySystemValvesItsReportListsTheValvesOfThatRun()
    {
        var project = IsolationTwoDTests.Valved();
        var regInfo = AssetService.GetInstance().AssetRegInfo;
        (regInfo.RunBreakValveLayer, regInfo.RunBreakValveIDFld) = ("Valve", "ASSETID");
        string results = AssetService.GetInstance().GetModelValveResiliencePath("Base");
        string title = "";

        using (WaterProject.SignIn())
            Drive(ModelModule.RunResilence, Click("frmResilence", "btnRun", f => Field<RadioButton>(f, "optValve").Checked = true),
                On("frmResilence", f => f.Close(), _ => File.Exists(results)));
        // The report's window title is captured before it is closed, because it carries the valve
        // count.
        Drive(ModelModule.RunPipeCriticalityReport, On("frmValveResilienceReport", f => { title = f.Text; f.Close(); }));

        Assert.Equal("Valve Resilience Report (2 valves)", title);
    }

    [Fact]
    public async Task TheTwinEditorIsRefusedWithoutAWaterLicence()
    {
        var project = WaterProject.Opened();

        // This test makes no sign-in, so there is no water licence. The editor returns false and
        // logs the message checked below.
        Assert.False(await ModelModule.TwinEditorAsync((int)CyneTra.Core.Common.WaterAssetType.Pipe));

        Assert.Contains(project.Messages, m => m.Description == "It requires an AquaTwin Water license to launch Twin Editor.");
    }

    [Fact]
    public void ValvePrioritizationOffersTheSavedSelectionsAsClosablePipes()
    {
        var project = WaterProject.Opened();
        // A saved selection named Closable holds pipe P2. Valve prioritization should list it by
        // name.
        ModelJobTests.SaveSelection(project, "Closable", (CyneTra.Core.Common.WaterAssetType.Pipe, "P2"));
        string[] items = Array.Empty<string>();

        // As the Data Explorer's valve replacement prioritization item publishes it.
        Drive(() => PublishedCommandTests.Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ValvePrioritization }), On("frmValvePrioritization", f => { items = Field<ComboBox>(f, "cmbClosablePipes").Items.Cast<string>().ToArray(); f.BeginInvoke(new Action(f.Close)); }));

        // The list starts with a blank entry, followed by each saved selection's name.
        Assert.Equal(new[] { "", "Closable" }, items);
    }
}
