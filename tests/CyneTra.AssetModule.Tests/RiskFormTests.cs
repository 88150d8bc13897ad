/*
 * Opens the risk and asset forms through the module's entry points, plays each one like a user,
 * then checks what the forms stored. Every test builds a throwaway risk project, seeds it through
 * the service where needed, and passes Drive a launch action plus an ordered list of steps. Each
 * step looks for its form among the open ones and returns false until that form is there. Buttons
 * that open further modal dialogs are clicked through BeginInvoke, so the step returns before the
 * dialog blocks. Results are read back from the project service, the map or files on disk, and
 * Dispose closes any module form a test left open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Risk;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Risk;
using TelraTec.Model;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The risk and asset forms as their entries open them: LOF/COF scoring, the risk wizard, remaining useful life, asset map, failure prediction, pipe score, ML model builder and risk report options.</summary>
[Collection("Risk")]
public sealed class RiskFormTests : IDisposable
{
    /// <summary>
    /// Runs after every test and disposes all open forms from the module's assembly. ToArray takes
    /// a snapshot because disposing a form alters OpenForms.
    /// </summary>
    public void Dispose()
    {
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// Searches the form's whole control tree; Single fails the test if the name is missing or
    /// repeated.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>A loading dialog stays, finished, until the user closes it.</summary>
    private static bool CloseLoading(Form[] forms)
    {
        // The loading dialog, if any. Its cancel button reads Close once the work ends, and this
        // step waits for that.
        var loading = forms.OfType<frmCreateProgressStatus>().SingleOrDefault();
        var close = loading == null ? null : Find<Button>(loading, "btnCancel");
        // The step returns false in two cases: when no dialog is open (close is null), and when
        // the button shows any other text, meaning the work is still running.
        if (close?.Text != "&Close") return false;
        close.PerformClick();
        return true;
    }

    [Fact]
    public void AnLofIsScoredInTheClassifyDialogAndSavedFromItsEditor()
    {
        // The risk project is disposed when the test ends.
        using var project = new RiskProject();

        AssetFormTests.Drive(() => AssetModule.EditLOFInfo("Age"),
            forms =>
            {
                var form = forms.OfType<frmCreateAssetCOFLOF>().SingleOrDefault();
                if (form == null) return false;
                // The field is chosen before classifying, so the classify dialog has the age
                // values to class.
                Find<ComboBox>(form, "cmbField").SelectedItem = "Age";
                // Classify opens a modal dialog, so the click is posted to the form rather than
                // made here, which lets this step return.
                form.BeginInvoke(new Action(HydraulicTests.FindItem(form, "btnLOFClassify").PerformClick));
                return true;
            },
            forms =>
            {
                // Ages come classed in fixed 20-year steps, the last up to 200; the user sets a range instead.
                var classify = forms.OfType<frmClassify>().SingleOrDefault();
                if (classify == null) return false;
                // The grid is bound to a list of classes whose breakers are the upper bounds of
                // the classes.
                Assert.Equal(new[] { 20d, 40d, 60d, 80d, 200d }, ((List<ClassInfo>)Find<DevExpress.XtraGrid.GridControl>(classify, "grid").DataSource).Select(c => c.Breaker));
                classify.BeginInvoke(new Action(HydraulicTests.FindItem(classify, "btnValueRange").PerformClick));
                return true;
            },
            forms =>
            {
                var range = forms.OfType<frmClassifyValueRange>().SingleOrDefault();
                if (range == null) return false;
                // A maximum of 100 in 4 classes splits evenly into breakers 25, 50, 75 and 100, as
                // the saved LOF later shows.
                Find<TextBox>(range, "txtMax").Text = "100";
                Find<NumericUpDown>(range, "numClasses").Value = 4;
                Find<Button>(range, "okButton").PerformClick();
                return true;
            },
            forms =>
            {
                // Waits until the range dialog has closed before confirming the classify dialog.
                if (forms.OfType<frmClassifyValueRange>().Any()) return false;
                Find<Button>(forms.OfType<frmClassify>().Single(), "okButton").PerformClick();
                return true;
            },
            forms =>
            {
                // The editor's OK, which saves the LOF, is pressed only after the classify dialog
                // is gone.
                if (forms.OfType<frmClassify>().Any()) return false;
                Find<Button>(forms.OfType<frmCreateAssetCOFLOF>().Single(), "btnOK").PerformClick();
                return true;
            });

        var lof = project.Service.GetLOFInfo(RiskProject.PipeType, "Age");
        Assert.Equal("Age", lof.FieldName);
        Assert.Equal(new[] { 25d, 50d, 75d, 100d }, lof.Classes.Select(c => c.Breaker));
        Assert.Equal(new[] { 2f, 5f, 7f, 10f }, lof.Classes.Select(c => c.Score));
    }

    [Fact]
    public void TheRiskWizardRunsItsLofAndCofAndSavesTheResultsWhenClosed()
    {
        using var project = new RiskProject();
        var service = project.Service;
        // The LOF and COF, scored and run in their editors.
        Assert.True(AssetAnalysisRunService.RunLofCof(service, RiskProject.AttributeItem("Age", "Age", (20, 2), (50, 6), (200, 10)), isCof: false).Success);
        Assert.True(AssetAnalysisRunService.RunLofCof(service, RiskProject.AttributeItem("Size", "Diameter", (200, 2), (400, 5), (1000, 10)), isCof: true).Success);
        // The risk is stored with its LOF and COF names and the seed matrices but no results; the
        // wizard's run fills those in.
        Assert.True(service.SaveRiskInfoToDB(new RiskInfo { Name = "Base", LOFList = new List<string> { "Age" }, COFList = new List<string> { "Size" }, RiskMatrices = RiskMatrix.GetRiskMatrixSeed() }));

        // The entry shows a loading dialog first, and it has to be closed before the wizard can be
        // driven.
        AssetFormTests.Drive(() => AssetModule.EditRiskInfo("Base"),
            CloseLoading,
            forms =>
            {
                var form = forms.OfType<frmCreateAssetRisk>().SingleOrDefault();
                if (form == null) return false;
                // The run goes through the form's semantic run command. The close is then posted,
                // and the save prompt it raises is answered Yes by the last step.
                form.InvokeSemanticCommand("run");
                form.BeginInvoke(new Action(form.Close));
                return true;
            },
            HydraulicTests.Answer("Yes"));

        // Keyed by asset id, so each pipe's score can be checked on its own.
        var results = service.GetRiskInfo("Base").RiskResults.ToDictionary(r => r.AssetId);
        // LOF x COF: 10 x 2, 6 x 5 and 2 x 10.
        Assert.Equal(20f, results["P1"].RiskScore);
        Assert.Equal(30f, results["P2"].RiskScore);
        Assert.Equal(20f, results["P3"].RiskScore);
    }

    [Fact]
    public void TheRemainingUsefulLifeIsRunFromItsFormAndSavedWhenClosed()
    {
        using var project = new RiskProject();
        // P1's stored LOF of 0.5 in the Base risk feeds the remaining-life run.
        Assert.True(project.Service.SaveRiskInfoToDB(new RiskInfo { Name = "Base", RiskResults = new List<RiskResult> { new RiskResult { AssetId = "P1", LOF = 0.5f } } }));

        AssetFormTests.Drive(() => AssetModule.EditRULInfo("RUL"),
            forms =>
            {
                var form = forms.OfType<frmRemainUsefulLife>().SingleOrDefault();
                if (form == null) return false;
                // The install-year field and a default life of 100 years are set before the group
                // editor is opened.
                Find<ComboBox>(form, "cmbInstallYearField").SelectedItem = "InstallYear";
                Find<TextBox>(form, "txtDefaultLife").Text = "100";
                form.BeginInvoke(new Action(HydraulicTests.FindItem(form, "btnAssetGroup").PerformClick));
                return true;
            },
            forms =>
            {
                // The groups are loaded from the material field; PVC lives 60 years.
                var groups = forms.OfType<frmRULAssetGroup>().SingleOrDefault();
                if (groups == null) return false;
                ((ToolStripComboBox)HydraulicTests.FindItem(groups, "cmbPipeGroupField")).SelectedItem = "Material";
                // Load fills the grid with one group per value of the chosen material field.
                HydraulicTests.FindItem(groups, "btnLoad").PerformClick();
                return true;
            },
            forms =>
            {
                var groups = forms.OfType<frmRULAssetGroup>().Single();
                // Returns false until the PVC group has been loaded into the grid.
                var pvc = ((List<RULAssetGroup>)Find<DevExpress.XtraGrid.GridControl>(groups, "grid").DataSource).SingleOrDefault(g => g.Group == "PVC");
                if (pvc == null) return false;
                // The life is set on the bound group object itself, so the form reads 60 years for
                // PVC back from its list.
                pvc.Expetancy = 60;
                // The group editor is closed before Run is posted on the main form, so the run
                // sees the edited life.
                groups.Close();
                var form = forms.OfType<frmRemainUsefulLife>().Single();
                form.BeginInvoke(new Action(HydraulicTests.FindItem(form, "btnRun").PerformClick));
                return true;
            },
            forms =>
            {
                // The run opens its report.
                var report = forms.OfType<Report.frmAssetDetailReport>().SingleOrDefault();
                if (report == null) return false;
                // The report is disposed directly, and the main form's close is posted so its save
                // prompt can be answered Yes.
                report.Dispose();
                var form = forms.OfType<frmRemainUsefulLife>().Single();
                form.BeginInvoke(new Action(form.Close));
                return true;
            },
            HydraulicTests.Answer("Yes"));

        // Remaining-life results, keyed by asset id.
        var results = project.Service.GetRULInfo("RUL").RULResults.ToDictionary(r => r.AssetId);
        Assert.Equal(15, results["P1"].RUL);   // (100 - 70) x (1 - 0.5)
        Assert.Equal(55, results["P3"].RUL);   // 60 - 5
    }

    [Fact]
    public void TheAssetMapIsDrawnFromTheRiskResultsOnTheChosenField()
    {
        using var project = new RiskProject();
        // The map draw works under a project key, pointed here at an .aprx path in the project's
        // folder.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        Assert.True(project.Service.SaveRiskInfoToDB(new RiskInfo
        {
            Name = "Base",
            RiskResults = new List<RiskResult> { new RiskResult { AssetId = "P1", RiskLevel = RiskLevel.High }, new RiskResult { AssetId = "P2", RiskLevel = RiskLevel.Low } }
        }));

        AssetFormTests.Drive(AssetModule.LuanchAssetMapDisplay,
            forms =>
            {
                var form = forms.OfType<frmCreateAssetMap>().SingleOrDefault();
                if (form == null) return false;
                // Draws from the risk data on the RiskLevel field.
                Find<RadioButton>(form, "optDataTypeRisk").Checked = true;
                Find<ComboBox>(form, "cmbField").SelectedItem = "RiskLevel";
                Find<Button>(form, "btnCreateMap").PerformClick();
                return true;
            },
            forms =>
            {
                // The layer appears in the active map some time after the click, so the step waits
                // for PipeRisk to be found.
                if (MapView.Active.Map.FindLayers("PipeRisk", true).Count == 0) return false;
                forms.OfType<frmCreateAssetMap>().Single().Close();
                return true;
            });

        var layer = MapView.Active.Map.FindLayers("PipeRisk", true).OfType<FeatureLayer>().Single();
        // Feature class access runs on the queued task, and Result blocks the test until the read
        // finishes.
        var levels = QueuedTask.Run(() =>
        {
            var found = new Dictionary<string, int>();
            // Maps each asset id to the integer risk level stored on its feature.
            using var cursor = layer.GetFeatureClass().Search();
            while (cursor.MoveNext()) found[cursor.Current["AssetId"].ToString()] = Convert.ToInt32(cursor.Current["RiskLevel"]);
            return found;
        }).Result;
        Assert.Equal((int)RiskLevel.High, levels["P1"]);
        Assert.Equal((int)RiskLevel.Low, levels["P2"]);
        // The chosen field is kept in the registry's map display settings.
        Assert.Equal("RiskLevel", project.Service.AssetRegInfo.AssetMapDisplayInfo.Field);
    }

    [Fact]
    public void TheFailurePredictionWizardListsThePredictionsAndKeepsTheChosenHorizon()
    {
        using var project = new RiskProject();
        // Seeds the model results: P1 predicts a failure in its first year, and P2 predicts none.
        File.WriteAllText(Path.Combine(project.Service.GetAssetDataPath(true), "ModelResult.json"),
            "[{\"AssetId\":\"P1\",\"Prediction1\":true},{\"AssetId\":\"P2\"}]");
        // The wizard's Next and Finish buttons sit one level inside its child panels, so the
        // search looks through the children of wizd for a button with that text.
        Button Wizard(Form form, string text) => form.Controls.Find("wizd", true).Single().Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).Single(b => b.Text == text);

        AssetFormTests.Drive(AssetModule.FailurePrediction,
            forms =>
            {
                var form = forms.OfType<frmAssetFailurePrediction>().SingleOrDefault();
                if (form == null) return false;
                // The 20-year horizon is chosen before the first Next, which leads to the
                // predictions page.
                Find<RadioButton>(form, "opt20Years").Checked = true;
                Wizard(form, "Next >").PerformClick();
                var predictions = (List<ModelResult>)Find<DevExpress.XtraGrid.GridControl>(form, "grid").DataSource;
                Assert.Equal(new[] { "P1", "P2" }, predictions.Select(p => p.AssetId));
                Wizard(form, "Next >").PerformClick();
                // One failure predicted for the year after the reference year.
                var predicted = (List<FailureCountInfo>)Find<DevExpress.XtraCharts.ChartControl>(form, "chart").Series["Predicted Failures"].DataSource;
                Assert.Equal((2026, 1), (predicted[0].Year, predicted[0].Total));
                // One point per year across the 20-year horizon.
                Assert.Equal(20, predicted.Count);
                Wizard(form, "Finish").PerformClick();
                return true;
            });

        // Finish keeps the chosen horizon on the registry.
        Assert.Equal(PredictionHorizon.TwentyYear, project.Service.AssetRegInfo.PredictionHorizon);
    }

    [Fact]
    public void ThePipeScoreWindowScoresAStoredInspectionThatHasNoReportYet()
    {
        // Instead of a risk project, this test sets up a bare sewer registry in a fresh GUID-named
        // folder.
        TestBootstrapper.Start();
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new AssetRegInfo { AssetCategory = AssetCategory.Sewer, AssetDataPath = Path.Combine(Path.GetTempPath(), "cynetra-score-" + Guid.NewGuid().ToString("N")) };
        var inspection = new Inspection { InspectionID = 1, PipeID = "P1", Total_Length = 100, Date = new DateTime(2024, 5, 1) };
        // A single defect, 12 units along a pipe 100 units long.
        inspection.Conditions.Add(new Condition { PACP_Code = "B", Distance = 12 });
        Assert.True(service.SavePipeInspectionInfoToDB(new PipeInspectionInfo { Name = "Survey1", DefectCodeStandardId = "pacp-v7", Inspections = new List<Inspection> { inspection } }));

        // No score report exists yet, so the window has to score the stored survey itself.
        AssetFormTests.Drive(() => AssetModule.ShowPipeScore("Survey1"), forms =>
        {
            var form = forms.OfType<frmPipeScore>().SingleOrDefault();
            if (form == null) return false;
            // The grid sits at most one level deep, so only the form's children and their children
            // are searched.
            var grid = form.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<DevExpress.XtraGrid.GridControl>().Single();
            Assert.Equal("P1", Assert.Single((List<PipeScoreResult>)grid.DataSource).PipeID);
            return true;
        });

        // The report is written for the next opening.
        Assert.True(File.Exists(Path.Combine(service.GetAssetDataPath(8, true), "PipeScore", "Survey1.json")));
        // Clears the registry, so later tests don't reuse this sewer setup.
        service.AssetRegInfo = null;
    }

    [Fact]
    public void TheModelBuilderAddsATimeSeriesRowAndSavesTheModelInputToTheProject()
    {
        using var project = new RiskProject();
        // The builder reads and writes this CSV, which starts with a header and one row.
        string file = Path.Combine(project.Service.GetAssetDataPath(true), "timeseries_forecast_model.csv");
        File.WriteAllLines(file, new[] { "Datetime,TSValue", "2024-01-01 00:00:00,1.5" });

        AssetFormTests.Drive(() => AssetModule.MLModelBuilder(MLAppType.TimeseriesForecast), forms =>
        {
            var form = forms.OfType<frmAssetMLModelBuilder>().SingleOrDefault();
            if (form == null) return false;
            // Add appends a second row, which is set to 2.5 through the bound list before saving.
            HydraulicTests.FindItem(form, "btnAdd").PerformClick();
            var rows = (List<TSModelInput>)Find<DevExpress.XtraGrid.GridControl>(form, "grid").DataSource;
            rows[1].TSValue = 2.5f;
            HydraulicTests.FindItem(form, "btnSave").PerformClick();
            form.Close();
            return true;
        });

        var lines = File.ReadAllLines(file);
        // The header, the seeded row and the added row.
        Assert.Equal(3, lines.Length);
        Assert.EndsWith(",1.5", lines[1]);
        Assert.EndsWith(",2.5", lines[2]);
    }

    [Fact]
    public void TheModelBuilderSavesTheModelInputReadablyUnderACommaDecimalCulture()
    {
        using var project = new RiskProject();
        string file = Path.Combine(project.Service.GetAssetDataPath(true), "timeseries_forecast_model.csv");
        File.WriteAllLines(file, new[] { "Datetime,TSValue", "2024-01-01 00:00:00,1.5" });

        AssetFormTests.Drive(() => AssetModule.MLModelBuilder(MLAppType.TimeseriesForecast), forms =>
        {
            var form = forms.OfType<frmAssetMLModelBuilder>().SingleOrDefault();
            if (form == null) return false;
            // The culture is swapped only around Save and restored in finally, so de-DE applies to
            // the write alone and not to the rest of the thread.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { HydraulicTests.FindItem(form, "btnSave").PerformClick(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            form.Close();
            return true;
        });

        // Even under de-DE the value keeps its point and the date keeps its month/day/year form. A
        // decimal comma would have split the line into three comma-separated fields.
        Assert.Equal("01/01/2024 00:00:00,1.5", File.ReadAllLines(file)[1]);
    }

    [Fact]
    public void TheRiskReportOptionsSwitchTheReportToUnweightedScoresAndKeepTheChoice()
    {
        using var project = new RiskProject();
        var service = project.Service;
        // The report is opened under a project key in the project's folder.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        Assert.True(AssetAnalysisRunService.RunLofCof(service, RiskProject.AttributeItem("Age", "Age", (20, 2), (50, 6), (200, 10)), isCof: false).Success);
        Assert.True(AssetAnalysisRunService.RunLofCof(service, RiskProject.AttributeItem("Size", "Diameter", (200, 2), (400, 5), (1000, 10)), isCof: true).Success);
        // RunRisk computes and stores the Base risk from the Age LOF and the Size COF.
        Assert.True(AssetAnalysisRunService.RunRisk(service, new RiskInfo { Name = "Base", LOFList = new List<string> { "Age" }, COFList = new List<string> { "Size" }, LOFDataSource = 1, RiskMatrices = RiskMatrix.GetRiskMatrixSeed() }).Success);
        // Weighted display is switched on first, so turning it off in the options is a real
        // change.
        service.AssetRegInfo.DisplayWeightedLOFCOF = true;
        // Holds the report grid's first data source, so the test can tell when the report has been
        // rebuilt.
        object weighted = null;

        AssetFormTests.Drive(() => AssetModule.AssetRiskDetailReport(Report.DetailReportType.RiskResult),
            CloseLoading,
            forms =>
            {
                var report = forms.OfType<Report.frmAssetDetailReport>().SingleOrDefault();
                if (report == null) return false;
                weighted = Find<DevExpress.XtraGrid.GridControl>(report, "gridReport").DataSource;
                report.BeginInvoke(new Action(HydraulicTests.FindItem(report, "btnOptions").PerformClick));
                return true;
            },
            forms =>
            {
                var options = forms.OfType<frmAssetOptions>().SingleOrDefault();
                if (options == null) return false;
                var view = Find<PropertyGrid>(options, "propertyGrid1").SelectedObject;
                // The option is set through the type descriptor of the property grid's selected
                // object, the same path the grid uses when a user edits a value.
                System.ComponentModel.TypeDescriptor.GetProperties(view)["DisplayWeightedLOFCOF"].SetValue(view, false);
                Find<Button>(options, "okButton").PerformClick();
                return true;
            },
            forms =>
            {
                var report = forms.OfType<Report.frmAssetDetailReport>().Single();
                // This is a reference comparison: while the grid still holds the first list, the
                // report hasn't refreshed and the step returns false.
                if (Find<DevExpress.XtraGrid.GridControl>(report, "gridReport").DataSource == weighted) return false;
                report.Close();
                return true;
            });

        // The unweighted choice stays on the registry after the report closes.
        Assert.False(service.AssetRegInfo.DisplayWeightedLOFCOF);
    }
}
