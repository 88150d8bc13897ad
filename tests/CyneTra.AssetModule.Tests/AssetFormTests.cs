/*
 * Drives the asset module's WinForms dialogs the way their callers open them, then checks what
 * each one saved through the project service or left in its bound objects. Forms that open
 * modelessly are found in `Application.OpenForms` as soon as the launching call returns. Forms
 * that open modally, or only after an await, are handled by step lambdas run from a timer, through
 * `Drive` here or `HydraulicTests.RunModal`. Each step returns false until its form is present.
 * Most tests build a `RiskProject` in a using block, and `Dispose` closes any of this module's
 * forms left open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The module's forms as their callers open them: rehab, LCCA, defect codes, PFI, reports, telemetry, bulk editing, ID search, packaging, live models and options.</summary>
[Collection("Risk")]
public sealed class AssetFormTests : IDisposable
{
    /// <summary>
    /// Disposes only forms whose type comes from the `AssetModule` assembly. Host forms, and forms
    /// from other assemblies, are left to their own owners. The list is copied with `ToArray` first
    /// because disposing a form changes `OpenForms` while it is being enumerated.
    /// </summary>
    public void Dispose()
    {
        // The modeless editors and the rehab report stay open after a test.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// Searches the whole control tree by name and insists on exactly one match. If a designer name
    /// is missing or duplicated, the test fails here rather than at a later null reference.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>
    /// Works only for forms shown modelessly, since a modal form would block the caller before this
    /// runs. `Single` fails if a previous test left another form of the same type open.
    /// </summary>
    private static T Open<T>() where T : Form => System.Windows.Forms.Application.OpenForms.OfType<T>().Single();

    /// <summary>
    /// Plays the steps on a timer and pumps until they are done, for callers whose forms open
    /// after an await or after the modal call returns (60 s at most).
    /// </summary>
    internal static void Drive(Action start, params Func<Form[], bool>[] steps)
    {
        // Index of the step that is waiting for its form. It moves on only when that step returns
        // true.
        int next = 0;
        // The first exception thrown by a step. Once it is set, no further steps run and the open
        // forms are torn down.
        Exception failure = null;
        // One deadline covers all the steps together, not each step separately.
        var until = DateTime.UtcNow.AddSeconds(60);
        // A WinForms timer ticks through the message queue. It therefore keeps firing inside any
        // modal loop that `start` or a step opens, which is how steps reach forms shown by
        // blocking calls.
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // Stopped for the length of the tick so that a slow step cannot overlap the next tick.
            // If the tick returns without restarting it, that tells the pump loop below to finish.
            timer.Stop();
            // The open forms are captured at each tick, so every step sees the current set and can
            // wait for a form that opens later.
            Form[] forms = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray();
            if (failure == null && DateTime.UtcNow < until)
            {
                // A step that returns false is tried again on the next tick, 50 ms later. A step
                // that throws ends the run, and its exception is reported by the assert below.
                try { if (steps[next](forms)) next++; }
                catch (Exception ex) { failure = ex; }
            }
            // Out of time or failed, the forms go one a tick, the last opened first, so that
            // each modal call returns and the test fails.
            if (failure != null || DateTime.UtcNow > until) { if (forms.Length == 0) return; forms.Last().Dispose(); }
            else if (next == steps.Length) return;
            // Reached while steps remain, or while forms are still being torn down after a failure
            // or timeout. The timer stays stopped only once all steps have passed, or once no
            // forms are left after a failure.
            timer.Start();
        };
        // Saved so that the finally block can restore this thread's context after the worker's
        // context has been cleared.
        var context = System.Threading.SynchronizationContext.Current;
        // A form made on the QueuedTask worker by an earlier test leaves its context there, where
        // nothing pumps it: the awaits inside queued work would never resume.
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => System.Threading.SynchronizationContext.SetSynchronizationContext(null)).Wait();
        // Held until `Drive` returns and released by the using declaration.
        using var ui = UiThread.Own();
        try
        {
            // Started before `start` runs, so that a modal form opened by `start` is already being
            // polled from inside its own loop.
            timer.Start();
            // May block in a modal loop until a step, or the teardown, closes the form. Once it
            // returns, the loop below keeps pumping for forms that open afterwards.
            start();
            // `DoEvents` runs the timer's ticks on this thread. The loop ends when a tick returns
            // without calling `timer.Start`.
            while (timer.Enabled) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }
        // A caller whose forms were taken away may throw; the step's failure is the one to tell.
        catch (Exception) when (failure != null) { }
        finally { System.Threading.SynchronizationContext.SetSynchronizationContext(context); }
        // Checked before the step count, so a step's own exception is the failure that gets
        // reported.
        Assert.Null(failure);
        // Catches a run that timed out with steps still waiting, where no step ever threw.
        Assert.Equal(steps.Length, next);
    }

    [Fact]
    public void TheDecisionTreeIsRunOnTheAssetsAndSavedWithItsPlans()
    {
        // Disposing the project at the end of the using block releases the project the test built.
        using var project = new RiskProject();
        // Saves the rehab info named "RR" for the pipe type, which the decision tree form then
        // opens by that name.
        Assert.True(project.Service.SaveRehabInfoToDB(RiskProject.PipeType, RiskProject.LargePipesReplaced("RR")));

        // The run waits on this thread's message loop, so its awaits must resume through it.
        var context = System.Threading.SynchronizationContext.Current;
        // A form made on the QueuedTask worker by an earlier test leaves its context there, where
        // nothing pumps it: the awaits inside queued work would never resume.
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => System.Threading.SynchronizationContext.SetSynchronizationContext(null)).Wait();
        // Held while the rehab form is opened and run on this thread, and released when the method
        // returns.
        using var ui = UiThread.Own();
        try
        {
            // Opens the decision tree form without blocking, so `Open` can find it right away.
            AssetModule.EditRehabInfo("RR");
            var form = Open<Rehab.frmAssetDecisionTree>();
            // Run first and then Save: the plans being saved are the ones the run produced.
            Find<Button>(form, "btnRun").PerformClick();
            Find<Button>(form, "btnSave").PerformClick();
        }
        finally { System.Threading.SynchronizationContext.SetSynchronizationContext(context); }
        // The run shows its plans in the rehab report.
        Drive(() => { }, forms =>
        {
            // Waits for the report form, which is shown only after the run. `Drive`'s no-op start
            // just pumps messages until it appears.
            var report = forms.OfType<Report.frmAssetDetailReport>().SingleOrDefault();
            report?.Close();
            return report != null;
        });

        // Keyed by asset id, so a plan saved twice for one asset would throw here instead of being
        // silently compared.
        var plans = project.Service.GetRehabInfo(RiskProject.PipeType, "RR").RehabPlans.ToDictionary(p => p.AssetId);
        // P1 keeps "No Action" while P2 and P3 are replaced; the three actions are read back from
        // what the form saved.
        Assert.Equal("No Action", plans["P1"].Action);
        Assert.Equal("Replace", plans["P2"].Action);
        Assert.Equal("Replace", plans["P3"].Action);
    }

    [Fact]
    public void TheRehabCostTableIsEditedAndSavedForTheActiveAssetType()
    {
        using var project = new RiskProject();

        // The cost editor opens modelessly; the method name is used as it stands.
        AssetModule.LuanchRehabCost();
        var form = Open<frmAssetRehabCost>();
        // The grid is bound to a `BindingList`, so adding to that list adds a row exactly as
        // typing into the grid would.
        var costs = (BindingList<RehabCost>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource;
        costs.Add(new RehabCost { Name = "Slip lining", Diameter = 300, CostEach = 125 });
        // Save writes the list for the active asset type and sets `m_bOK`, which the next line
        // checks.
        Find<Button>(form, "btnSave").PerformClick();

        Assert.True(form.m_bOK);
        // Read back from the project for the pipe type, so a cost kept only in the form's list
        // would not count.
        Assert.Equal(125, project.Service.GetRehabCosts(RiskProject.PipeType).Single(c => c.Name == "Slip lining").CostEach);
    }

    [Fact]
    public void ACustomDefectCodeStandardIsEditedAndSavedForSewerPipes()
    {
        // Started here because this test builds its own settings and does not use `RiskProject`.
        TestBootstrapper.Start();
        // A unique folder per run keeps this test's defect standards apart from those of any other
        // run.
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-defects-" + Guid.NewGuid().ToString("N"));
        var service = AssetService.GetInstance();
        // The sewer pipe (conduit) is the active asset type.
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = folder, AssetCategory = AssetCategory.Sewer };
        int pipes = (int)SewerAssetType.Conduit;
        // The new standard's generated id is what both the form and the readback use to address
        // it.
        DefectCodeStandard standard = service.CreateCustomDefectCodeStandard(pipes, "City");

        AssetModule.LuanchDefectCode(standard.Id);
        var form = Open<frmDefectCode>();
        var codes = (BindingList<DefectCode>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource;
        codes.Add(new DefectCode { Code = "XR", Description = "Root intrusion" });
        // Saves the grid's list into the standard addressed by `standard.Id`.
        Find<Button>(form, "btnSave").PerformClick();

        Assert.True(form.m_bOK);
        // After saving, the standard holds exactly the one code that was added.
        Assert.Equal(new[] { "XR" }, service.GetDefectCodeStandard(pipes, standard.Id).DefectCodes.Select(c => c.Code));
        // Cleared so later tests do not pick up this test's settings, and its folder is removed.
        service.AssetRegInfo = null;
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ThePfiShowsTheAttributesMostImportantFirst()
    {
        using var project = new RiskProject();
        // Weights of 0.2 for Diameter, 0.7 for Age and 0 for Material. The expected list is Age
        // then Diameter: ordered by weight, highest first, with the zero-weight row dropped.
        File.WriteAllLines(Path.Combine(project.Service.GetAssetDataPath(true), "PFI.csv"),
            new[] { "Feature,Weight,ChangeInAUC,Confidence", "Diameter,0.2,-0.02,0.9", "Age,0.7,-0.11,0.9", "Material,0,-0.3,0.9" });

        // Each step returns false until its form is open and is tried again later.
        HydraulicTests.RunModal(() => AssetModule.LaunchPFI(MLAppType.FailurePrediction), forms =>
        {
            // `SingleOrDefault` is used because the step is polled before the form has opened,
            // when no match is normal.
            var form = forms.OfType<frmAssetPFI>().SingleOrDefault();
            if (form == null) return false;
            // A zero weight leaves the attribute out.
            Assert.Equal(new[] { "Age", "Diameter" }, ((System.Collections.Generic.List<PFI>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource).Select(p => p.Feature));
            // The close is posted so that the step returns before the modal form goes away.
            form.BeginInvoke(new Action(form.Close));
            return true;
        });
    }

    [Fact]
    public void TheRiskSummaryReportListsTheAssetsOfEachRiskLevel()
    {
        using var project = new RiskProject();
        // Two High rows of 5280 each and one Low row of 2640, read by the summary report below.
        Assert.True(project.Service.SaveRiskInfoToDB(new RiskInfo { Name = "Base", RiskResults = new List<RiskResult>
        {
            new RiskResult { AssetId = "P1", RiskLevel = RiskLevel.High, Length = 5280 },
            new RiskResult { AssetId = "P2", RiskLevel = RiskLevel.High, Length = 5280 },
            new RiskResult { AssetId = "P3", RiskLevel = RiskLevel.Low, Length = 2640 }
        } }));

        // Filled inside the step, then asserted once the modal call has returned.
        string[] rows = null;
        HydraulicTests.RunModal(() => AssetModule.LaunchReport(SummaryReportType.RiskSummary), forms =>
        {
            var form = forms.OfType<frmSummaryReport>().SingleOrDefault();
            if (form == null) return false;
            // Rows are read from the grid view, which is what the user sees, rather than from the
            // data source.
            var view = (GridView)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").MainView;
            // Each row is rendered as "Item: Value" so that one array holds the whole report.
            rows = Enumerable.Range(0, view.RowCount).Select(i => view.GetRowCellValue(i, "Item") + ": " + view.GetRowCellValue(i, "Value")).ToArray();
            form.BeginInvoke(new Action(form.Close));
            return true;
        });

        // The High rows total 10560 and show as length 2; the Low row's 2640 shows as 0.5. The
        // shown length is the summed length divided by 5280.
        Assert.Equal(new[] { "Assets: 3", "High risk: 2 assets, length 2", "Low risk: 1 assets, length 0.5" }, rows);
    }

    [Fact]
    public void ATelemetryDataSourceIsEditedAndSavedToTheProject()
    {
        // The telemetry sources are saved with, and read back from, this project.
        using var project = new RiskProject();

        HydraulicTests.RunModal(AssetModule.LuanchCalibrationManager, forms =>
        {
            var form = forms.OfType<frmTelemetryManager>().SingleOrDefault();
            if (form == null) return false;
            // The third parameter in the list is the one the final assert reads back as
            // "Pressure". Selecting it loads its source into the property grid.
            Find<DevExpress.XtraEditors.ListBoxControl>(form, "lstParameters").SelectedIndex = 2;
            // The property grid edits this object directly, so setting `URL` is the same as typing
            // it into the grid.
            var source = (TelemetryDataSourceInfo)Find<PropertyGrid>(form, "propertyGrid1").SelectedObject;
            source.URL = "http://localhost/pressure";
            // Saves the sources, including the edited one, to the project.
            Find<DevExpress.XtraEditors.SimpleButton>(form, "btnSave").PerformClick();
            return true;
        });

        // Read back through the service, so the URL must have reached the project and not just the
        // form.
        Assert.Equal("http://localhost/pressure", project.Service.GetTelemetryDatasources().Single(s => s.Parameter == "Pressure").URL);
    }

    [Fact]
    public void BulkEditingWritesOneValueIntoTheFocusedColumnOfEveryRowAndTheTableSavesIt()
    {
        using var project = new RiskProject();
        // The bulk edit below has to change P1 from 3 and from 4 on these two objects.
        var subcatchments = new List<Core.SWMM.Subcatchment>
        {
            new Core.SWMM.Subcatchment { AssetId = "S1", Infiltration = new Editor.SWMM.Infiltration { P1 = 3 } },
            new Core.SWMM.Subcatchment { AssetId = "S2", Infiltration = new Editor.SWMM.Infiltration { P1 = 4 } }
        };
        // As the SWMM twin editor opens its tables.
        using var table = new frmEditTable();
        // The table edits the subcatchments' infiltration values, as the SWMM twin editor does.
        Assert.True(table.Init(EditTableType.Infiltration, subcatchments));
        table.Show();
        var view = (GridView)Find<DevExpress.XtraGrid.GridControl>(table, "gridControl1").MainView;
        // The bulk edit writes into the focused column, so P1 is the column changed.
        view.FocusedColumn = view.Columns["P1"];
        var items = Find<ToolStrip>(table, "toolStrip1").Items;

        // The split button's main part opens the bulk editing dialog modally.
        HydraulicTests.RunModal(((ToolStripSplitButton)items["btnBulkEditing"]).PerformButtonClick, forms =>
        {
            var form = forms.OfType<Utl.frmBulkEditing>().SingleOrDefault();
            if (form == null) return false;
            // The "all" option applies the value to every row, not only the selected ones.
            Find<RadioButton>(form, "rdoAll").Checked = true;
            Find<ComboBox>(form, "cmbValue").Text = "7.5";
            Find<Button>(form, "okButton").PerformClick();
            return true;
        });
        // Only Save copies the grid's values back into the subcatchments. Without it, the assert
        // below would still see 3 and 4.
        items["btnSave"].PerformClick();

        // P1 goes from 3 and 4 to 7.5 on both rows.
        Assert.Equal(new[] { 7.5, 7.5 }, subcatchments.Select(s => s.Infiltration.P1));
    }

    [Fact]
    public void AnEditAfterSavingTheInfiltrationTableStaysOutOfTheSubcatchmentUntilSavedAgain()
    {
        using var project = new RiskProject();
        var subcatchments = new List<Core.SWMM.Subcatchment> { new Core.SWMM.Subcatchment { AssetId = "S1", Infiltration = new Editor.SWMM.Infiltration { P1 = 3 } } };
        using var table = new frmEditTable();
        Assert.True(table.Init(EditTableType.Infiltration, subcatchments));
        table.Show();
        var view = (GridView)Find<DevExpress.XtraGrid.GridControl>(table, "gridControl1").MainView;
        var items = Find<ToolStrip>(table, "toolStrip1").Items;
        // Edits the row through the view, as a cell edit in the grid would.
        view.SetRowCellValue(0, "P1", 5d);
        // Writes 5 back into the subcatchment.
        items["btnSave"].PerformClick();
        // Changed after the save; the subcatchment must not see this value until another save.
        view.SetRowCellValue(0, "P1", 9d);

        // The 5 from the save holds and the later 9 does not, which shows the grid edits a copy.
        Assert.Equal(5, subcatchments[0].Infiltration.P1);
    }

    [Fact]
    public void AnEditAfterSavingTheRdiiTableStaysOutOfTheJunctionUntilSavedAgain()
    {
        using var project = new RiskProject();
        // The junction's RDII area starts at 3. The edits below set 5, save, then set 9.
        var junctions = new List<Core.SWMM.Junction> { new Core.SWMM.Junction { AssetId = "J1", Inflows = new Editor.SWMM.Inflow { RDII = new Editor.SWMM.RDII { UHgroup = "UH1", SewerArea = 3 } } } };
        using var table = new frmEditTable();
        Assert.True(table.Init(EditTableType.InflowsRDII, junctions));
        table.Show();
        var view = (GridView)Find<DevExpress.XtraGrid.GridControl>(table, "gridControl1").MainView;
        view.SetRowCellValue(0, "SewerArea", 5d);
        // Writes the 5 into the junction; the 9 entered next is not saved.
        Find<ToolStrip>(table, "toolStrip1").Items["btnSave"].PerformClick();
        view.SetRowCellValue(0, "SewerArea", 9d);

        // The junction keeps the saved 5, not the later 9.
        Assert.Equal(5, junctions[0].Inflows.RDII.SewerArea);
    }

    [Fact]
    public void AnEditAfterSavingTheDwfTableStaysOutOfTheJunctionUntilSavedAgain()
    {
        using var project = new RiskProject();
        // One dry weather flow with a base of 3. The edits below set 5, save, then set 9.
        var junctions = new List<Core.SWMM.Junction> { new Core.SWMM.Junction { AssetId = "J1", Inflows = new Editor.SWMM.Inflow { DWFs = new List<Editor.SWMM.DWF> { new Editor.SWMM.DWF { Base = 3 } } } } };
        using var table = new frmEditTable();
        Assert.True(table.Init(EditTableType.InflowsDWF, junctions));
        table.Show();
        var view = (GridView)Find<DevExpress.XtraGrid.GridControl>(table, "gridControl1").MainView;
        view.SetRowCellValue(0, "Base", 5d);
        // Saves the 5; the 9 entered next stays in the grid only.
        Find<ToolStrip>(table, "toolStrip1").Items["btnSave"].PerformClick();
        view.SetRowCellValue(0, "Base", 9d);

        // The junction keeps the saved 5 and not the 9 entered after saving.
        Assert.Equal(5, junctions[0].Inflows.DWFs[0].Base);
    }

    [Fact]
    public void TheIdSearchFindsTheAssetsByIdAndZoomsToTheOneChosen()
    {
        using var project = new RiskProject();
        // Cleared so that `Instance` builds a new pane and no pane or text from a previous test is
        // reused.
        DocWinProperty.Instance = null;
        DocWinProperty pane = DocWinProperty.Instance;
        using var host = new Form();
        // The pane is hosted in a plain form so that its search box and toolbar are created and
        // can be found.
        host.Controls.Add(pane);
        // Removed before the host closes, so the host's disposal does not dispose the pane that
        // `Instance` still holds.
        host.FormClosing += (s, e) => host.Controls.Remove(pane);
        host.Show();
        // The search text "p" is expected to match all three pipe ids, P1 to P3.
        Find<ComboBox>(host, "cmbID").Text = "p";
        // The split button's main part opens the results dialog modally.
        var search = (ToolStripSplitButton)Find<ToolStrip>(host, "toolStripSearch").Items["btnSearchID"];

        string[] found = null;
        HydraulicTests.RunModal(search.PerformButtonClick, forms =>
        {
            var form = forms.OfType<frmSearchID>().SingleOrDefault();
            var list = form == null ? null : Find<ListView>(form, "lstResults");
            // Waits for the results list to fill, not just for the dialog to appear, since the
            // dialog can show before its search has finished.
            if (list == null || list.Items.Count == 0) return false;
            // The second column holds the asset id.
            found = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
            // Selects P2, the row that the zoom step below checks.
            list.Items[1].Selected = true;
            // `ListView` has no public way to raise a double click, so the protected
            // `OnDoubleClick` is called through reflection. This zooms as the user's double click
            // would.
            typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
            return true;
        }, forms =>
        {
            // P2 runs along y = 100.
            if (ArcGIS.Desktop.Mapping.MapView.Active.Extent.Center.Y != 100) return false;
            // Closing the dialog lets the modal call return.
            forms.OfType<frmSearchID>().Single().Close();
            return true;
        });
        // Closing the host removes the pane first, through the `FormClosing` handler.
        host.Close();

        Assert.Equal(new[] { "P1", "P2", "P3" }, found);
    }

    [Fact]
    public void LccaSavesItsRatesAndReplacesEachPipeAtItsLowestLifeCycleCost()
    {
        using var project = new RiskProject();
        // The LCCA settings are saved under this project key, which the interest rate assert
        // depends on.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        // Setup costs of 1000 to replace and 100 to rehab, the figures in the cost comment below.
        Assert.True(project.Service.SaveRehabCostToDB(new List<RehabCost>
        {
            new RehabCost { Name = "Replace", SetupCost = 1000 },
            new RehabCost { Name = "Rehab", SetupCost = 100 }
        }, RiskProject.PipeType));

        Drive(AssetModule.LuanchLCCA, forms =>
        {
            var form = forms.OfType<frmAssetRehabLCCA>().SingleOrDefault();
            if (form == null) return false;
            // Entered as a percentage: 4 is stored as 0.04, as the assert below checks.
            Find<TextBox>(form, "txtInterest").Text = "4";
            // Run shows the report that the next step closes.
            Find<DevExpress.XtraEditors.SimpleButton>(form, "btnRun").PerformClick();
            return true;
        }, forms =>
        {
            var report = forms.OfType<Report.frmAssetDetailReport>().SingleOrDefault();
            if (report == null) return false;
            report.Close();
            return true;
        });

        // The rate typed into the form is saved as a fraction in the project settings.
        Assert.Equal(0.04, project.Service.AssetRegInfo.LCCAInfo.InterestRate);
        // Sorted by id so the tuples can be compared in order.
        var plans = project.Service.GetLCCARehabPlanData().OrderBy(p => p.AssetId).ToList();
        Assert.Equal(new[] { ("P1", "CI", 100d, 1955), ("P2", "DI", 100d, 1995), ("P3", "PVC", 100d, 2020) }, plans.Select(p => (p.AssetId, p.Material, p.Length, p.InstallYear)));
        // 1000 / 1.04^(age + 1) to replace, plus 100 x 0.07 ((age - 3) / 50)^2.5 of risk past the
        // default curve's 3 years: lowest at 96.
        Assert.Equal(new[] { (96, 55.3) }, plans.Select(p => (p.ReplaceAge, p.MinOwnershipCost)).Distinct());
        // P1 installed in 1955 and replaced at age 96 gives 2051.
        Assert.All(plans, p => Assert.Equal(p.InstallYear + p.ReplaceAge, p.ReplaceYear));
    }

    [Fact]
    public void LccaScalesAPipesRiskCostByItsPredictedRisk()
    {
        using var project = new RiskProject();
        // The same costs as the LCCA dialog test, but the run is called directly with no form.
        Assert.True(project.Service.SaveRehabCostToDB(new List<RehabCost> { new RehabCost { Name = "Replace", SetupCost = 1000 }, new RehabCost { Name = "Rehab", SetupCost = 100 } }, RiskProject.PipeType));
        // A score of 0.5 is given for P1 only.
        File.WriteAllText(Path.Combine(project.Service.GetAssetDataPath(true), "ModelResult.json"), "[{\"AssetId\":\"P1\",\"Score\":0.5}]");

        // `.Result` blocks until the run completes; the test needs no form.
        var plans = AssetModule.RunLCCAAsync(project.Service.AssetRegInfo.LCCAInfo).Result.OrderBy(p => p.AssetId).ToList();

        // Only P1 has a prediction: its risk cost is halved. The others keep the full cost.
        Assert.Equal(new[] { 3d, 6d, 6d }, plans.Select(p => p.LifeCycleCost.Single(c => c.Age == 50).RiskCost).ToArray());
    }

    [Fact]
    public void TheProjectFolderIsPackagedIntoOneZipWithoutItsBackups()
    {
        using var project = new RiskProject();
        // The project folder and the zip are both placed under the test's own folder.
        string folder = Path.Combine(project.Folder, "Risk.Water"), zip = Path.Combine(project.Folder, "Risk.zip");
        Directory.CreateDirectory(Path.Combine(folder, "Asset"));
        // Holds a copy of the asset file, which must not end up in the zip.
        Directory.CreateDirectory(Path.Combine(folder, ".backups"));
        File.WriteAllText(Path.Combine(folder, "Asset", "Base.json"), "{}");
        File.WriteAllText(Path.Combine(folder, ".backups", "Base.json"), "{}");
        // The folder that packaging reads from.
        ProjectService.GetInstance().SetProjectPath(folder);

        HydraulicTests.RunModal(AssetModule.PackageProject, forms =>
        {
            var form = forms.OfType<frmPackageProject>().SingleOrDefault();
            if (form == null) return false;
            // Where the zip is written.
            Find<TextBox>(form, "txtOutput").Text = zip;
            // Clicked after this step, so that the next one can answer the message it shows.
            form.BeginInvoke(new Action(Find<Button>(form, "okButton").PerformClick));
            return true;
        }, HydraulicTests.Answer("OK"));

        // The zip is extracted to a fresh folder so that only its own contents are listed.
        string unpacked = Path.Combine(project.Folder, "Unpacked");
        System.IO.Compression.ZipFile.ExtractToDirectory(zip, unpacked);
        // One file is expected: the asset file. The `.backups` copy is left out.
        Assert.Equal(new[] { Path.Combine(unpacked, "Asset", "Base.json") }, Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void ANewLiveModelIsNamedGivenItsDataAndSaved()
    {
        using var project = new RiskProject();

        // Two dialogs open in turn: first the name, then the editor for the named model.
        HydraulicTests.RunModal(DocWinData.Instance.CreateNewLiveModel, forms =>
        {
            var name = forms.OfType<frmCreateNewATLive>().SingleOrDefault();
            if (name == null) return false;
            // The name the model is saved under and read back by.
            Find<DevExpress.XtraEditors.TextEdit>(name, "txtName").Text = "Night";
            Find<Button>(name, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmEditLiveModel>().SingleOrDefault();
            if (form == null) return false;
            object view = Find<PropertyGrid>(form, "propertyGrid1").SelectedObject;
            // The editor's settings type is used only through its property descriptor, which sets
            // "Parameter" just as the property grid would.
            TypeDescriptor.GetProperties(view)["Parameter"].SetValue(view, "Pressure");
            ((BindingList<LiveDataItem>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource).Add(new LiveDataItem { Parameter = "Pressure", AssetID = "J1" });
            // Saves the parameter and the data item under the name "Night".
            Find<DevExpress.XtraEditors.SimpleButton>(form, "btnSave").PerformClick();
            return true;
        });

        LiveModelInfo saved = project.Service.GetLiveModelInfo("Night");
        Assert.Equal("Pressure", saved.Parameter);
        // Exactly one data item is expected, and its asset must be J1.
        Assert.Equal("J1", Assert.Single(saved.LiveDataItems).AssetID);
    }

    /// <summary>The option dialogs share one property view; this is the UDF options' command.</summary>
    [Fact]
    public void OptionsEditedInTheirDialogAreSavedWithTheProjectSettings()
    {
        using var project = new RiskProject();
        string key = Path.Combine(project.Folder, "Risk.aprx");
        // The options are saved next to this key, in the file the assert reads.
        ProjectService.GetInstance().SetProjectKey(key);

        HydraulicTests.RunModal(UDFUtl.LuanchUDFOptons, forms =>
        {
            var form = forms.OfType<frmUDFOptions>().SingleOrDefault();
            if (form == null) return false;
            object view = Find<PropertyGrid>(form, "propertyGrid1").SelectedObject;
            // Set through the descriptor, as the grid would set it.
            TypeDescriptor.GetProperties(view)["HydrantDistance"].SetValue(view, 75.0);
            Find<Button>(form, "okButton").PerformClick();
            return true;
        });

        // Read straight from the settings file, so only values saved to disk count.
        var saved = AssetRegInfo.ReadData(key + ".ATD").UDFOptions;
        Assert.Equal(75, saved.HydrantDistance);
        // The data source the dialog did not touch keeps `Layer`.
        Assert.Equal(Core.UDF.UDFHydrantDatasource.Layer, saved.HydrantDatasource);
    }

    [Fact]
    public void ExportingTheModelInputIsRefusedWithoutALicence()
    {
        using var project = new RiskProject();
        var messages = new List<string>();
        // The message bus the export uses to report its refusal.
        var events = (Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null);
        // Collects every message the export publishes during this test.
        events.GetEvent<Core.Events.OnMsgEvent>().Subscribe(m => messages.Add(m.Description));

        // With no licence signed in, the export is expected to stop before opening its form.
        Utl.CommonUtl.LaunchINPFileExport();

        Assert.Contains("This function requires an AquaTwin Water license.", messages);
        // Neither the refusal message nor a stray export form may appear.
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmExportINPFile);
    }

    [Fact]
    public void ApplyingAWaveSpeedToTheSelectedPipesKeepsTheOtherPipesSpeeds()
    {
        using var project = new RiskProject();
        // Created only when `GetInstance` has none, because the next lines go through
        // `GetInstance`.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // Two pipes: P1 keeps its saved speed, and P2 is the one selected below.
        var model = new Core.Water.WaterModelInfo { Pipes = new() { new Core.Water.Pipe { AssetId = "P1" }, new Core.Water.Pipe { AssetId = "P2" } } };
        model.OptionHydraulic.FlowUnit = Core.Water.FlowUnit.LPS;
        // The surge editor and the calculator read the pipes from this model. It is cleared in the
        // finally block.
        ModelService.GetInstance().ModelInfo = model;
        // P1's speed was entered before; the calculator keeps its last inputs (steel in water, SI).
        Assert.True(project.Service.SaveSurgeModelInfoToDB(new Core.Water.Surge.SurgeModelInfo { Name = "Closure", PipeWaveSpeeds = new() { new Core.Water.Surge.PipeWaveSpeed { AssetID = "P1", Speed = 900 } },
            WaveSpeedCalculator = new Core.Water.Surge.WaveSpeed { FluidBulkModulus = 2.19, ElasticModulus = 207, Diameter = 300, WallThickness = 10, Restraint = 1 } }));
        // Pipes are selected on the map layer by their facility id.
        var pipes = (ArcGIS.Desktop.Mapping.FeatureLayer)ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().Single(l => l.Name == "wPressurizedMain");
        // Selecting P2 runs on the `QueuedTask` worker, as the ArcGIS Pro map API requires, and
        // waits for it to finish.
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => pipes.Select(new ArcGIS.Core.Data.QueryFilter { WhereClause = "FacilityID = 'P2'" })).Wait();

        // The finally block clears `ModelInfo` even when a step fails, so later tests start with
        // no model.
        try
        {
            Drive(() => DocWinData.Instance.EditSurgeModel("Closure"), forms =>
            {
                var form = forms.OfType<Surge.frmEditSurgeModel>().SingleOrDefault();
                if (form == null) return false;
                // Posted so that this step returns and the timer restarts before the calculator's
                // form opens. The next step then finds it on a later tick.
                form.BeginInvoke(new Action(Find<ToolStrip>(form, "toolStripMain").Items["btnCalculator"].PerformClick));
                return true;
            }, forms =>
            {
                var form = forms.OfType<Surge.frmWaveSpeed>().SingleOrDefault();
                if (form == null) return false;
                // Applies the calculated speed only to the selected pipe, P2.
                Find<CheckBox>(form, "chkApplyToSelection").Checked = true;
                // Calculate and close run after this step returns, so the next step sees the
                // result.
                form.BeginInvoke(new Action(() => { Find<Button>(form, "btnCalculate").PerformClick(); form.Close(); }));
                return true;
            }, forms =>
            {
                var form = forms.OfType<Surge.frmEditSurgeModel>().Single();
                // Waits until P2's speed has reached the surge editor's grid.
                if (!((List<Core.Water.Surge.PipeWaveSpeed>)Find<DevExpress.XtraGrid.GridControl>(form, "gridWave").DataSource).Any(w => w.AssetID == "P2")) return false;
                form.BeginInvoke(new Action(form.Close));
                return true;
            }, HydraulicTests.Answer("Yes"));
        }
        finally { ModelService.GetInstance().ModelInfo = null; }

        var saved = project.Service.GetSurgeModelInfo("Closure");
        // P1 keeps its 900 and P2 gets the calculated 1303.5; applying to the selection does not
        // overwrite other pipes.
        Assert.Equal(new[] { ("P1", 900d), ("P2", 1303.5) }, saved.PipeWaveSpeeds.Select(w => (w.AssetID, w.Speed)));
    }

    [Fact]
    public void TheWaveSpeedCalculatedForTheSelectedPipesIsSavedWithTheSurgeModel()
    {
        using var project = new RiskProject();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new Core.Water.WaterModelInfo { Pipes = new() { new Core.Water.Pipe { AssetId = "P1" }, new Core.Water.Pipe { AssetId = "P2" } } };
        model.OptionHydraulic.FlowUnit = Core.Water.FlowUnit.LPS;
        ModelService.GetInstance().ModelInfo = model;
        // This surge model starts with no pipe speeds. The speed saved for P2 must come from the
        // calculator.
        Assert.True(project.Service.SaveSurgeModelInfoToDB(new Core.Water.Surge.SurgeModelInfo { Name = "Closure" }));
        var pipes = (ArcGIS.Desktop.Mapping.FeatureLayer)ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().Single(l => l.Name == "wPressurizedMain");
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => pipes.Select(new ArcGIS.Core.Data.QueryFilter { WhereClause = "FacilityID = 'P2'" })).Wait();

        // Set by the posted action; the next step waits for it to be non-null.
        string speed = null;
        try
        {
            Drive(() => DocWinData.Instance.EditSurgeModel("Closure"), forms =>
            {
                var form = forms.OfType<Surge.frmEditSurgeModel>().SingleOrDefault();
                if (form == null) return false;
                form.BeginInvoke(new Action(Find<ToolStrip>(form, "toolStripMain").Items["btnCalculator"].PerformClick));
                return true;
            }, forms =>
            {
                var form = forms.OfType<Surge.frmWaveSpeed>().SingleOrDefault();
                if (form == null) return false;
                // Steel in water, SI: K 2.19 GPa, E 207 GPa, 300 by 10 mm, anchored throughout.
                // Its input rows are unnamed controls.
                foreach (var (box, value) in new[] { ("txtBulk", "2.19"), ("txtGravity", "1"), ("txtModulus", "207"), ("txtDiameter", "300"), ("txtThickness", "10"), ("txtPoisson", "0.3") })
                    ((TextBox)typeof(Surge.frmWaveSpeed).GetField(box, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form)).Text = value;
                ((ComboBox)typeof(Surge.frmWaveSpeed).GetField("cmbRestraint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form)).SelectedIndex = 1;
                Find<CheckBox>(form, "chkApplyToSelection").Checked = true;
                form.BeginInvoke(new Action(() =>
                {
                    Find<Button>(form, "btnCalculate").PerformClick();
                    // Read after Calculate so that the text shows the computed speed.
                    speed = Find<TextBox>(form, "txtSpeed").Text;
                    form.Close();
                }));
                return true;
            }, forms =>
            {
                var form = forms.OfType<Surge.frmEditSurgeModel>().Single();
                // Waits for both the posted calculation and a row in the wave speed grid.
                if (speed == null || ((List<Core.Water.Surge.PipeWaveSpeed>)Find<DevExpress.XtraGrid.GridControl>(form, "gridWave").DataSource).Count == 0) return false;
                form.BeginInvoke(new Action(form.Close));
                return true;
            }, HydraulicTests.Answer("Yes"));
        }
        finally { ModelService.GetInstance().ModelInfo = null; }

        // The text shown by the calculator, with its unit.
        Assert.Equal("1303.5 m/s", speed);
        var saved = project.Service.GetSurgeModelInfo("Closure");
        // Only the selected P2 is saved, with the speed the calculator showed.
        Assert.Equal(new[] { ("P2", 1303.5) }, saved.PipeWaveSpeeds.Select(w => (w.AssetID, w.Speed)));
        // The calculator's inputs are also saved with the surge model.
        Assert.Equal(207, saved.WaveSpeedCalculator.ElasticModulus);
    }
}
