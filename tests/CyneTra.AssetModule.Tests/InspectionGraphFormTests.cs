/*
 * Drives the asset module's inspection, FaultView, manhole, asset-update, live model, RDII
 * calibration, graph and table-tool forms through their real entry points, and checks what they
 * compute or save. Each test seeds a project or model and starts a form from its launcher, menu
 * item or button. It then passes step callbacks to a shared driver. A step returns false while the
 * form or state it needs has not appeared yet, and true once it has acted, so steps follow the
 * order in which the dialogs open. Controls are reached through their private field names, and
 * Dispose disposes whatever module forms a test left open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraWizard;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The inspection, FaultView, RDII result, live model, graph option and table tool forms as their callers open them.</summary>
[Collection("AssetModule")]
public sealed class InspectionGraphFormTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so this runs after
    /// every test in the class.
    /// </summary>
    public void Dispose()
    {
        // Only forms whose type comes from the module's assembly are disposed. ToArray takes a
        // snapshot first, because disposing a form removes it from OpenForms and would otherwise
        // change the collection during enumeration.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// Reads a form's private field by name through the shared helper. Tests use it to set inputs
    /// and press buttons the way a user would.
    /// </summary>
    private static T Field<T>(object owner, string name) => ImportEditFormTests.Field<T>(owner, name);

    /// <summary>The survey project as a sewer network whose pipes are the survey's pipe layer.</summary>
    internal static SurveyProject SewerSurvey()
    {
        var project = new SurveyProject();
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        // The pipe layer name set here is the one Material looks up on the active map.
        project.Service.AssetRegInfo.GetPipeLayerMappingInfo().LayerName = "wPressurizedMain";
        return project;
    }

    [Fact]
    public void InspectionQaChecksTheHeadersOfASampleAndScoresTheCodingErrorsFound()
    {
        using var project = SewerSurvey();
        var inspection = new Inspection { InspectionID = 7, Upstream_MH = "MH-1", Downstream_MH = "MH-2", Direction = "Downstream", Material = "VCP" };
        // Two conditions, a broken pipe (B) and a longitudinal crack (CL), get condition IDs 1 and
        // 2 from their index.
        inspection.Conditions = new[] { "B", "CL" }.Select((code, i) => new Condition { ConditionID = i + 1, InspectionID = 7, PACP_Code = code }).ToList();
        Assert.True(project.Service.SavePipeInspectionInfoToDB(new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection> { inspection } }));
        // Another set is the active one; the sample comes from the set the user picks.
        Assert.True(project.Service.SavePipeInspectionInfoToDB(new PipeInspectionInfo { Name = "Autumn", Inspections = new List<Inspection> { new Inspection { InspectionID = 9 } } }));
        // With Autumn active, the sample read later can only be Survey's if the form follows the
        // combo selection rather than the active set.
        project.Service.AssetRegInfo.SetActiveAssetAnalysis(8, AssetNameType.Inspection, "Autumn");

        // The steps fill these values, and the assertions run only after the driver returns.
        string header = null, summary = null;
        // The first step fills the opening wizard page, the second acts once the header page is
        // ready, and the third waits for the wizard to close.
        AssetFormTests.Drive(AssetModule.LuanchInspectionQC, forms =>
        {
            // SingleOrDefault lets the step report false until the form appears; later steps use
            // Single, which also asserts that it is the only one.
            var form = forms.OfType<frmInspectionQA>().SingleOrDefault();
            if (form == null) return false;
            Field<ComboBox>(form, "cmbInspection").SelectedItem = "Survey";
            Field<RadioButton>(form, "optExisting").Checked = true;
            Field<WizardControl>(form, "wizardControl1").PerformClick(WizardCommandButton.Next);
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmInspectionQA>().Single();
            header = Field<WizardPage>(form, "wizardPageQCHeader").DescriptionText;
            // The header page's description stays empty until the sample has been loaded, so the
            // step returns false until then.
            if (string.IsNullOrEmpty(header)) return false;
            // The grid is bound to the sampled inspections themselves, so setting QCCheck on this
            // list changes what the later pages score.
            var sample = (List<Inspection>)Field<DevExpress.XtraGrid.GridControl>(form, "gridInspection").DataSource;
            // The reviewer marks the broken pipe as a critical coding error.
            sample.Single().Conditions[0].QCCheck = DefectCodeQCError.CriticalCodeError;
            var wizard = Field<WizardControl>(form, "wizardControl1");
            // Two more pages forward reach the summary page, whose text is read before Finish
            // closes the wizard.
            wizard.PerformClick(WizardCommandButton.Next);
            wizard.PerformClick(WizardCommandButton.Next);
            summary = Field<RichTextBox>(form, "txtSummary").Text;
            wizard.PerformClick(WizardCommandButton.Finish);
            return true;
        }, forms => !forms.OfType<frmInspectionQA>().Any());

        Assert.Equal("1 of 1 inspection(s) has been selected.", header);
        // Five of the 32 header fields are missing; a critical error costs 5 points.
        Assert.Contains("Average Header Accuracy Level: 84.38%", summary);
        // The one critical error takes the detail score from 100 down to 95.
        Assert.Contains("Average Detail Accuracy Points: 95", summary);
    }

    [Fact]
    public void InspectionQaStaysOnItsFirstPageWithoutTheWaitCursorWhenTheSampleIsZeroPercent()
    {
        using var project = SewerSurvey();
        Assert.True(project.Service.SavePipeInspectionInfoToDB(new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection> { new Inspection { InspectionID = 7 } } }));

        (string, bool) state = default;
        AssetFormTests.Drive(AssetModule.LuanchInspectionQC, forms =>
        {
            var form = forms.OfType<frmInspectionQA>().SingleOrDefault();
            if (form == null) return false;
            Field<ComboBox>(form, "cmbInspection").SelectedItem = "Survey";
            Field<RadioButton>(form, "optExisting").Checked = true;
            // A sample of 0 percent selects no inspections.
            Field<DevExpress.XtraEditors.TextEdit>(form, "txtSamplePercent").Text = "0";
            var wizard = Field<WizardControl>(form, "wizardControl1");
            wizard.PerformClick(WizardCommandButton.Next);
            // The page name and wait cursor are recorded right after Next and before Close,
            // because the form is gone afterwards.
            state = (wizard.SelectedPage.Name, form.UseWaitCursor);
            form.Close();
            return true;
        }, forms => !forms.OfType<frmInspectionQA>().Any());

        // The wizard did not move past its welcome page and did not leave the wait cursor on.
        Assert.Equal(("welcomeWizardPage1", false), state);
    }

    [Fact]
    public void FaultViewScoresEachPipesDefectsAndSavesTheScores()
    {
        using var project = SewerSurvey();
        // Three defects count toward the score: a break (B) and two longitudinal cracks (CL). The
        // obstacle (OB) is marked fixed.
        var defects = new[] { "B", "CL", "CL", "OB" }.Select(code => new FaultViewDefect { Defect = code }).ToList();
        defects[3].Fixed = true;
        Assert.True(project.Service.SaveFaultViewDataToDB(new List<FaultViewPipe> { new FaultViewPipe { PipeID = "S-1", Defects = defects } }));

        AssetFormTests.Drive(AssetModule.LuanchFaultView, forms =>
        {
            var form = forms.OfType<frmFaultView>().SingleOrDefault();
            if (form == null) return false;
            // Score computes the per-defect and per-pipe scores, and Save stores them where
            // GetFaultViewPipes reads them back.
            Field<ToolStripItem>(form, "btnScore").PerformClick();
            Field<ToolStripItem>(form, "btnSave").PerformClick();
            form.Close();
            return true;
        });

        // PACP grades: broken 4, longitudinal crack 2; the fixed obstacle counts for nothing.
        var pipe = Assert.Single(project.Service.GetFaultViewPipes());
        // Peak is the highest grade, 4, and total is 4 + 2 + 2 = 8. Mean is 8 over the three
        // unfixed defects, 2.67, shown as 2.7. The quick score is the peak grade and its count (4,
        // 1) followed by the next grade and its count (2, 2), giving 4122.
        Assert.Equal((4d, 8d, 2.7, "4122"), (pipe.PeakScore, pipe.TotalScore, pipe.MeanScore, pipe.QuickScore));
        // Scores stay in input order, and the fixed obstacle scores 0.
        Assert.Equal(new[] { 4d, 2, 2, 0 }, pipe.Defects.Select(d => d.Score));
    }

    [Fact]
    public void ManholeInspectionIsRefusedWithoutAnAssetProLicence()
    {
        using var project = SewerSurvey();

        // With junctions as the active sewer asset type, the inspection manager is asked for
        // manhole inspection.
        project.Service.AssetRegInfo.SewerActiveAssetType = (int)SewerAssetType.Junction;

        // The launch runs inside the message collector. The refusal must show up among the
        // collected texts, and no manhole form may open.
        var messages = TwinSetRdiiTests.Messages(() => AssetModule.LuanchInspectionManager());

        Assert.Contains("It requires an AquaTwin Asset Pro license to run Manhole Inspection.", messages);
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmManholeInspection);
    }

    /// <summary>Behind the licence: the editor as its caller opens it, importing the survey tables.</summary>
    [Fact]
    public void ManholeSurveyImportGivesAnInspectionWhoseIdIsTakenANewIdAndMovesItsConditions()
    {
        using var project = SewerSurvey();
        // The existing set holds inspection 7 for MH-1. The imported inspection has no manhole
        // number, which is how the test finds it afterwards.
        var info = new ManholeInspectionInfo { Name = "Manholes", Inspections = new List<ManholeInspection> { new ManholeInspection { InspectionID = 7, Manhole_Number = "MH-1" } } };
        using var form = new frmManholeInspection();
        // Init loads the set into the editor, which is created directly instead of through the
        // licensed launcher.
        Assert.True(form.Init(info));

        AssetFormTests.Drive(Field<ToolStripItem>(form, "mnuImportSurveyData").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmManholeImportSurveyData>().SingleOrDefault();
            if (dialog == null) return false;
            // These tasks are not awaited; the next step waits until both field lists are filled
            // before it continues.
            _ = dialog.SetSemanticValueAsync("inspectionSource", "SurveyInspections");
            _ = dialog.SetSemanticValueAsync("conditionSource", "SurveyConditions");
            return true;
        }, forms =>
        {
            var dialog = forms.OfType<frmManholeImportSurveyData>().Single();
            // Auto-mapping needs the source fields, so the step returns false while either list is
            // still empty.
            if (Field<ListBox>(dialog, "lstInspectionField").Items.Count == 0 || Field<ListBox>(dialog, "lstConditionField").Items.Count == 0) return false;
            _ = dialog.InvokeSemanticCommandAsync("autoMapInspections");
            _ = dialog.InvokeSemanticCommandAsync("autoMapConditions");
            // Import closes the dialog, and the last step waits for that to happen.
            Field<Button>(dialog, "btnImport").PerformClick();
            return true;
        }, forms => !forms.OfType<frmManholeImportSurveyData>().Any());

        // 7 is taken: the new ID starts above the highest one plus the batch size.
        var imported = info.Inspections.Single(i => i.Manhole_Number == null);
        // 7 is taken and one inspection is imported, so the new ID has to exceed 7 + 1 = 8, which
        // gives 9.
        Assert.Equal(9, imported.InspectionID);
        // All three imported conditions, at distances 12.5, 30 and 41, now carry inspection ID 9.
        Assert.Equal(new[] { (9L, 12.5), (9L, 30d), (9L, 41d) }, imported.Conditions.OrderBy(c => c.ConditionID).Select(c => (c.InspectionID, c.Distance)));
    }

    [Fact]
    public void AContinuousManholeDefectGivesOneDraftRehabFromItsStartToItsFinish()
    {
        var inspection = new ManholeInspection { InspectionID = 1, AssetId = "MH-1", Wall_Depth = 10 };
        // Condition 1 at distance 2 starts a continuous defect (S01) and condition 2 at distance 5
        // finishes it (F01); both use code ISGL.
        inspection.Conditions = new[] { (1L, 2d, "S01"), (2L, 5d, "F01") }.Select(c => new ManholeCondition { ConditionID = c.Item1, Distance = c.Item2, Continuous = c.Item3, MACP_Code = "ISGL" }).ToList();
        using var form = new frmManholeInspection();

        // ISGL maps to the Lining method, priced at 100 each. BuildDraftRehabResults is called
        // directly, without any dialog.
        var drafts = form.BuildDraftRehabResults("Manholes", new List<ManholeInspection> { inspection }, new List<DefectCode> { new DefectCode { Code = "ISGL", RehabMethod = "Lining" } },
            new List<CyneTra.Core.Rehab.RehabCost> { new CyneTra.Core.Rehab.RehabCost { Name = "Lining", CostEach = 100 } }, CyneTra.Core.Rehab.RehabCostOption.Each);

        var draft = Assert.Single(drafts);
        // The single draft spans the defect: it starts at 2, its length is 5 - 2 = 3, and it lists
        // both condition IDs as "1,2".
        Assert.Equal((2d, 3d, "1,2"), (draft.Distance, draft.Length, draft.ConditionIDs));
    }

    /// <summary>
    /// Reads a pipe's Material value straight from the map's pipe layer, so tests can check what an
    /// update wrote or reverted.
    /// </summary>
    internal static string Material(string id) => ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
    {
        // Map and table access runs inside QueuedTask.Run, and .Result blocks the test until it
        // finishes. Single fails if the layer is missing or appears twice.
        var pipes = ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().Single(l => l.Name == "wPressurizedMain");
        using var cursor = pipes.GetTable().Search(new ArcGIS.Core.Data.QueryFilter { WhereClause = "FacilityID = '" + id + "'" });
        // The test fails here if no feature has that FacilityID.
        Assert.True(cursor.MoveNext());
        return (string)cursor.Current["Material"];
    }).Result;

    [Fact]
    public void AnInspectionsMaterialIsWrittenToItsPipeAndTheUpdateIsRevertedFromTheHistory()
    {
        using var project = new RiskProject();
        // Maps the pipe layer's material field to Material, the field that the update writes and
        // that Material reads.
        project.Service.AssetRegInfo.GetPipeLayerMappingInfo().MaterialField = "Material";
        var info = new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection> { new Inspection { InspectionID = 1, PipeID = "P1", Material = "VCP" } } };
        using var form = new frmPipeInspection();
        Assert.True(form.Init(info));

        AssetFormTests.Drive(Field<ToolStripItem>(form, "mnuUpdateAssetDatasource").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmInspectionAssetUpdate>().SingleOrDefault();
            if (dialog == null) return false;
            // Overwrite is chosen so that the pipe's existing material is replaced by the
            // inspection's VCP.
            Field<RadioButton>(dialog, "overwriteExisting").Checked = true;
            Field<Button>(dialog, "previewButton").PerformClick();
            return true;
        }, forms =>
        {
            var dialog = forms.OfType<frmInspectionAssetUpdate>().Single();
            // The step waits until Apply is enabled, which happens after the preview.
            if (!Field<Button>(dialog, "apply").Enabled) return false;
            Field<Button>(dialog, "apply").PerformClick();
            return true;
        }, forms =>
        {
            var dialog = forms.OfType<frmInspectionAssetUpdate>().Single();
            // A summary reporting one updated asset marks the update as finished.
            if (!Field<Label>(dialog, "summary").Text.StartsWith("Assets updated: 1.")) return false;
            dialog.Close();
            return true;
        });
        Assert.Equal("VCP", Material("P1"));

        AssetFormTests.Drive(Field<ToolStripItem>(form, "mnuUpdateHistory").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmInspectionAssetUpdateHistory>().SingleOrDefault();
            if (dialog == null) return false;
            // Revert is posted with BeginInvoke because it asks for confirmation in a modal box,
            // and a direct click would block this step until that box closed.
            dialog.BeginInvoke(new Action(Field<Button>(dialog, "revert").PerformClick));
            return true;
        }, HydraulicTests.Answer("Yes"), HydraulicTests.Answer("OK"), forms =>
        {
            // The Yes and OK answers before this step handle the confirmation and then the result
            // message, in that order.
            forms.OfType<frmInspectionAssetUpdateHistory>().Single().Close();
            return true;
        });
        // The revert puts back the material the pipe had before the update.
        Assert.Equal("CI", Material("P1"));
    }

    [Fact]
    public void AnUpdateHistoryFileOfAnotherVersionIsReportedInsteadOfFailingTheWholeHistory()
    {
        // A unique folder under the temp path keeps this test's history files apart from any
        // others.
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "update-history-" + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, "AssetUpdateHistory"));
        // A history file written as Version 2, with no changes, stands for a file of another
        // version.
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "AssetUpdateHistory", "old.json"), "{ \"Version\": 2, \"Changes\": [] }");

        // ReadAll returns the batches it could read and reports each unreadable file through
        // warnings, rather than throwing.
        var batches = new ServiceInspection.InspectionAssetUpdateHistory(folder).ReadAll(out var warnings);

        Assert.Empty(batches);
        // The single warning starts with the file's name, followed by the reason.
        Assert.StartsWith("old.json: ", Assert.Single(warnings));
    }

    [Fact]
    public void ALiveModelsRunIntervalSetInItsOptionsIsSavedWithIt()
    {
        using var project = new RiskProject();
        // The live model is saved first so that EditLiveModel can open it by name.
        Assert.True(project.Service.SaveLiveModelInfoToDB(new Core.Calibration.LiveModelInfo { Name = "Night" }));

        HydraulicTests.RunModal(() => DocWinData.Instance.EditLiveModel("Night"), forms =>
        {
            var form = forms.OfType<frmEditLiveModel>().SingleOrDefault();
            if (form == null) return false;
            // Options is posted with BeginInvoke because it opens a modal dialog that would
            // otherwise block this step.
            form.BeginInvoke(new Action(Field<DevExpress.XtraEditors.SimpleButton>(form, "btnOptions").PerformClick));
            return true;
        }, forms =>
        {
            var options = forms.OfType<frmATLiveOptions>().SingleOrDefault();
            if (options == null) return false;
            // 00:30:00 is half an hour, which is saved as 30 × 60 = 1800 seconds.
            Field<DevExpress.XtraEditors.TextEdit>(options, "txtInterval").Text = "00:30:00";
            Field<CheckBox>(options, "chkStopOnError").Checked = true;
            Field<Button>(options, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            // Save is clicked only after the options dialog has closed, so its values are already
            // back in the editor.
            if (forms.OfType<frmATLiveOptions>().Any()) return false;
            Field<DevExpress.XtraEditors.SimpleButton>(forms.OfType<frmEditLiveModel>().Single(), "btnSave").PerformClick();
            return true;
        });

        var saved = project.Service.GetLiveModelInfo("Night");
        Assert.Equal((1800, true), (saved.LiveRunInterval, saved.StopOnError));
    }

    /// <summary>The RDII calibration editor closed, a question whether to save it answered No.</summary>
    private static bool CalibrationClosed(Form[] forms)
    {
        // Once no calibration editor remains, the driver can finish. Otherwise the pending save
        // question gets No, and false keeps the step waiting until the editor is gone.
        if (!forms.OfType<RDII.frmEditRDIICal>().Any()) return true;
        HydraulicTests.Answer("No")(forms);
        return false;
    }

    [Fact]
    public void TheCalibratedRtkValuesReplaceThoseOfTheModelsUnitHydrographGroup()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Sewer);
        // The model's unit hydrograph group UH1 starts with R = 0.1, while the calibration Wet
        // holds the calibrated R = 0.25.
        var group = new Editor.SWMM.UHGroup { AssetId = "UH1", UHs = new() { new Editor.SWMM.UnitHydrograph { R = 0.1 } } };
        Application.ModelService.GetInstance().SWMMModelInfo = new Core.SWMM.SWMMModelInfo { Junctions = new() { new Core.SWMM.Junction { AssetId = "J1" } }, UHGroups = new() { group } };
        // Registers UH1 among the editor's UH group choices.
        Editor.EditorComboData.AppendItem(Editor.ComboDataType.UHGroup, "UH1");
        Application.AssetService.GetInstance().SaveRDIICalibrationInfo(new Core.Calibration.RDIICalibrationInfo { Name = "Wet", UHGroupID = "UH1", CalibUHs = new() { new Editor.SWMM.UnitHydrograph { R = 0.25 } } });
        // The finally block clears the SWMM model so that later tests do not see this one.
        try
        {
            AssetFormTests.Drive(() => DocWinData.Instance.EditRDIICalibration("Wet"), forms =>
            {
                var form = forms.OfType<RDII.frmEditRDIICal>().SingleOrDefault();
                if (form == null) return false;
                // Opening the RTK results is posted with BeginInvoke, because it shows a window
                // modally.
                form.BeginInvoke(new Action(Field<ToolStripItem>(form, "btnRTKResults").PerformClick));
                return true;
            }, forms =>
            {
                var results = forms.OfType<RDII.frmRTKResults>().SingleOrDefault();
                if (results == null) return false;
                // OK in the results window raises a question, which the next step answers Yes.
                results.BeginInvoke(new Action(Field<Button>(results, "btnOK").PerformClick));
                return true;
            }, HydraulicTests.Answer("Yes"), forms =>
            {
                if (forms.OfType<RDII.frmRTKResults>().Any()) return false;
                var form = forms.OfType<RDII.frmEditRDIICal>().Single();
                // Close is posted as well, since closing can ask whether to save, and
                // CalibrationClosed answers that No.
                form.BeginInvoke(new Action(form.Close));
                return true;
            }, CalibrationClosed);

            // The group object the model holds now carries 0.25.
            Assert.Equal(0.25, group.UHs.Single().R);
        }
        finally { Application.ModelService.GetInstance().SWMMModelInfo = null; }
    }

    [Fact]
    public void TheYRangeSetInTheGraphOptionsIsAppliedToTheChart()
    {
        // The returned service's registry is cleared in the finally block, together with the model
        // info.
        var service = GraphMapCompareTests.OpenProject(AssetCategory.Water);
        try
        {
            GraphMapCompareTests.OpenRunModel(service);
            using var form = new frmAssetGraph();
            Assert.True(form.Init(new Core.Info.GraphInfo { GraphType = Core.Info.GraphType.Time, AssetType = (int)WaterAssetType.Pipe, AssetId = "P1", Parameter = "Flow" }));
            // The graph is shown before the options button is pressed.
            form.Show();

            AssetFormTests.Drive(Field<ToolStripItem>(form, "btnGraphOptions").PerformClick, forms =>
            {
                var options = forms.OfType<frmAssetGraphOptions>().SingleOrDefault();
                if (options == null) return false;
                // Maximum 50 and minimum -5 become the Y axis limits.
                Field<TextBox>(options, "txtMax").Text = "50";
                Field<TextBox>(options, "txtMin").Text = "-5";
                Field<Button>(options, "okButton").PerformClick();
                return true;
            });

            var range = ((DevExpress.XtraCharts.XYDiagram)Field<DevExpress.XtraCharts.ChartControl>(form, "chart").Diagram).AxisY.WholeRange;
            Assert.Equal((50d, -5d), (Convert.ToDouble(range.MaxValue), Convert.ToDouble(range.MinValue)));
        }
        finally
        {
            Application.ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void TheRdiiPlotOfAJunctionGraphsItsMeasuredAndModelledFlows()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Sewer);
        // J1's measured data has two points, with values 2 and 3.
        var points = new List<Core.Calibration.CalibrationDataPoint> { new() { No = 1, Value = 2 }, new() { No = 2, Value = 3 } };
        Application.AssetService.GetInstance().SaveRDIICalibrationInfo(new Core.Calibration.RDIICalibrationInfo { Name = "Wet", CalibData = new() { new Core.Calibration.CalibrationData { AssetId = "J1", DataPoints = points } } });

        string[] series = null;
        List<Core.Calibration.CalibrationDataPoint> plotted = null;
        AssetFormTests.Drive(() => DocWinData.Instance.EditRDIICalibration("Wet"), forms =>
        {
            var form = forms.OfType<RDII.frmEditRDIICal>().SingleOrDefault();
            if (form == null) return false;
            // J1 is selected in the asset list so that Plot graphs that junction.
            Field<ListBox>(form, "lstAssetID").SelectedItem = "J1";
            form.BeginInvoke(new Action(Field<ToolStripItem>(form, "btnPlot").PerformClick));
            return true;
        }, forms =>
        {
            var graph = forms.OfType<Report.frmGenericGraph>().SingleOrDefault();
            if (graph == null) return false;
            var chart = Field<DevExpress.XtraCharts.ChartControl>(graph, "chart");
            // Series names and the bound data are captured before the graph is closed.
            series = chart.Series.Cast<DevExpress.XtraCharts.Series>().Select(s => s.Name).ToArray();
            plotted = (List<Core.Calibration.CalibrationDataPoint>)chart.DataSource;
            graph.Close();
            var form = forms.OfType<RDII.frmEditRDIICal>().Single();
            form.BeginInvoke(new Action(form.Close));
            return true;
        }, CalibrationClosed);

        // The measured series comes first, then wet-weather, dry-weather and combined model flows,
        // named as in the chart.
        Assert.Equal(new[] { "Measurement", "WWF", "DWF", "Model (WWF+ DWF)" }, series);
        // The chart is bound to J1's measured points.
        Assert.Equal(new[] { 2d, 3d }, plotted.Select(p => p.Value));
    }

    [Fact]
    public void TheExtractedRainfallEventsAreGraphedWithTheirRdiiTrendLine()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Sewer);
        // There are two events: rainfall 1 with RDII 0.15, and rainfall 2 with RDII 0.25.
        Application.AssetService.GetInstance().SaveRDIICalibrationInfo(new Core.Calibration.RDIICalibrationInfo
        {
            Name = "Wet",
            RainfallEvents = new() { new Core.Calibration.RDIIEvent { RainfallDepth = 1, RDIIDepth = 0.15 }, new Core.Calibration.RDIIEvent { RainfallDepth = 2, RDIIDepth = 0.25 } }
        });

        string[] series = null;
        AssetFormTests.Drive(() => DocWinData.Instance.EditRDIICalibration("Wet"), forms =>
        {
            var form = forms.OfType<RDII.frmEditRDIICal>().SingleOrDefault();
            if (form == null) return false;
            form.BeginInvoke(new Action(Field<ToolStripItem>(form, "btnExtractedResults").PerformClick));
            return true;
        }, forms =>
        {
            var results = forms.OfType<RDII.frmExtractedResults>().SingleOrDefault();
            if (results == null) return false;
            series = Field<DevExpress.XtraCharts.ChartControl>(results, "chartEvent").Series.Cast<DevExpress.XtraCharts.Series>().Select(s => s.Name).ToArray();
            results.Close();
            var form = forms.OfType<RDII.frmEditRDIICal>().Single();
            form.BeginInvoke(new Action(form.Close));
            return true;
        }, CalibrationClosed);

        // The line through (1, 0.15) and (2, 0.25) has slope (0.25 - 0.15) / (2 - 1) = 0.1 and
        // intercept 0.15 - 0.1 = 0.05; the trend series puts these values in its name.
        Assert.Equal(new[] { "Rainfall Events", "Function y = 0.1 * x + 0.05" }, series);
    }

    [Fact]
    public void TheFieldCalculatorMultipliesTheFocusedColumnOfEveryRow()
    {
        using var project = new RiskProject();
        // The P1 infiltration values are 3 and 4.25.
        var subcatchments = new List<Core.SWMM.Subcatchment>
        {
            new Core.SWMM.Subcatchment { AssetId = "S1", Infiltration = new Editor.SWMM.Infiltration { P1 = 3 } },
            new Core.SWMM.Subcatchment { AssetId = "S2", Infiltration = new Editor.SWMM.Infiltration { P1 = 4.25 } }
        };
        using var table = new frmEditTable();
        Assert.True(table.Init(EditTableType.Infiltration, subcatchments));
        table.Show();
        var view = (GridView)Field<DevExpress.XtraGrid.GridControl>(table, "gridControl1").MainView;
        // The calculator works on the focused column, so P1 is focused first.
        view.FocusedColumn = view.Columns["P1"];

        AssetFormTests.Drive(Field<ToolStripItem>(table, "mnuFieldCalculator").PerformClick, forms =>
        {
            var form = forms.OfType<Utl.frmFieldCalculator>().SingleOrDefault();
            if (form == null) return false;
            // Operation index 3 is the one the results show as multiplication: 3 × 2 = 6 and 4.25
            // × 2 = 8.5.
            Field<ComboBox>(form, "cmbOperation1").SelectedIndex = 3;
            Field<DevExpress.XtraEditors.TextEdit>(form, "txtValue1").EditValue = 2;
            Field<Button>(form, "okButton").PerformClick();
            Field<Button>(form, "button1").PerformClick();
            return true;
        });
        // Save writes the grid's values back into the subcatchments passed to Init.
        Field<ToolStripItem>(table, "btnSave").PerformClick();

        // Rounded to the one decimal place the dialog starts with.
        Assert.Equal(new[] { 6, 8.5 }, subcatchments.Select(s => s.Infiltration.P1));
    }

    [Fact]
    public void FieldStatisticsSummariseTheFocusedColumnOfTheTable()
    {
        using var project = new RiskProject();
        using var table = new frmEditTable();
        // One pattern, whose multipliers are 0.5, 1.5 and 1.
        Assert.True(table.Init(EditTableType.PatternsDetails, new List<Core.Water.Pattern> { new Core.Water.Pattern { ID = "PT1", Values = new[] { 0.5f, 1.5f, 1f } } }));
        table.Show();
        var view = (GridView)Field<DevExpress.XtraGrid.GridControl>(table, "gridControl1").MainView;
        // Statistics are taken over the focused Multiplier column.
        view.FocusedColumn = view.Columns["Multiplier"];

        List<FieldStatsticInfo> statistics = null;
        AssetFormTests.Drive(Field<ToolStripItem>(table, "btnFieldStatistics").PerformClick, forms =>
        {
            var form = forms.OfType<frmFieldStatistics>().SingleOrDefault();
            if (form == null) return false;
            statistics = (List<FieldStatsticInfo>)Field<DevExpress.XtraGrid.GridControl>(form, "grid").DataSource;
            form.Close();
            return true;
        });

        // Minimum is 0.5, maximum 1.5, sum 0.5 + 1.5 + 1 = 3, and average 3 / 3 = 1. Only the
        // first four rows are checked.
        Assert.Equal(new[] { ("Minimum", 0.5), ("Maximum", 1.5), ("Sum", 3d), ("Average", 1d) }, statistics.Take(4).Select(s => (s.Parameter, s.Value)));
    }
}
