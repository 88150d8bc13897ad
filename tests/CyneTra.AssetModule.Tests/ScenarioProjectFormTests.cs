/*
 * Drives asset-module forms the way their callers open them, then checks what was saved through
 * the services. Each test opens a project with TwinSetRdiiTests.OpenProject or RiskProject and
 * starts the form's launcher through AssetFormTests.Drive or HydraulicTests.RunModal. The steps
 * that follow find forms by type and click controls by name. A step returns false while the form
 * it needs isn't there yet. Dispose disposes every leftover form from the module's assembly and
 * clears the active model, so later tests in the collection start clean.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using Newtonsoft.Json;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Scenario manager, twin summary, project log, project grouping and report, draft rehab, decision tree, saved selections and workspaces, zone renaming and calibration groups as their callers open them.</summary>
[Collection("AssetModule")]
public sealed class ScenarioProjectFormTests : IDisposable
{
    public void Dispose()
    {
        // ToArray takes a snapshot first, because disposing a form changes OpenForms while it is
        // being enumerated.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
        if (ModelService.GetInstance() is { } model) model.ModelInfo = null;
    }

    /// <summary>
    /// Searches child controls at every depth. Single throws if the name matches no control or more
    /// than one.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>
    /// Matches only the items directly on a strip, not items inside drop-downs. The calibration
    /// test searches DropDownItems itself for that reason.
    /// </summary>
    private static ToolStripItem Item(Form form, string name) =>
        AllStrips(form).SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == name);

    /// <summary>
    /// Recurses through every child control to collect each ToolStrip, however deeply it is nested.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<ToolStrip> AllStrips(Control root) =>
        root.Controls.OfType<ToolStrip>().Concat(root.Controls.Cast<Control>().SelectMany(AllStrips));

    [Fact]
    public void TheScenarioManagerIsRefusedWithoutAWaterOrSewerLicence()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Water);
        // Each category has its own licence message. Afterwards neither scenario designer may be
        // open.
        Assert.Contains("It requires an AquaTwin Water license to create a scenario.", TwinSetRdiiTests.Messages(DocWinData.Instance.LuanchScenarioManager));
        TwinSetRdiiTests.OpenProject(AssetCategory.Sewer);
        Assert.Contains("It requires an AquaTwin Sewer license to create a scenario.", TwinSetRdiiTests.Messages(DocWinData.Instance.LuanchScenarioManager));
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmScenarioDesigner || f is SWMM.frmSWMMScenarioDesigner);
    }

    [Fact]
    public void TheProjectLogListsTheLoggedChanges()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Water);
        // ProjectLog has to be on for AddLog to record anything. The two entries give the "(2
        // entries)" title.
        AssetService.GetInstance().AssetRegInfo.ProjectLog = true;
        AssetService.GetInstance().AddLog("Risk", "Create", "LOF", "LOF1", "Created.");
        AssetService.GetInstance().AddLog("Risk", "Delete", "LOF", "LOF1", "Deleted.");

        AssetFormTests.Drive(AssetModule.ProjectLog, forms =>
        {
            var form = forms.OfType<frmLogReport>().SingleOrDefault();
            if (form == null) return false;
            Assert.Equal("Project Log (2 entries)", form.Text);
            // BeginInvoke defers the close until this step has returned.
            form.BeginInvoke(new Action(form.Close));
            return true;
        });
    }

    [Fact]
    public void TheTwinSummaryCountsTheActiveModelsElements()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Water);
        // Two junctions in the active model make the summary start with "Junctions: \t2".
        ModelService.GetInstance().ModelInfo = new Core.Water.WaterModelInfo { Junctions = new() { new Core.Water.Junction { AssetId = "J1" }, new Core.Water.Junction { AssetId = "J2" } } };

        AssetFormTests.Drive(ModelWrapper.DigitalTWinSummary, forms =>
        {
            var form = forms.OfType<frmScenarioSummary>().SingleOrDefault();
            if (form == null) return false;
            Assert.StartsWith("Junctions: \t2", Find<RichTextBox>(form, "txtSummary").Text);
            form.BeginInvoke(new Action(form.Close));
            return true;
        });
    }

    [Fact]
    public void ANewGroupingRuleAndTheOptionsAreSavedWithTheProject()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Water);
        var service = AssetService.GetInstance();
        // The pipe asset type is kept so the grouping can be read back afterwards.
        int pipes = service.AssetRegInfo.GetPipeAssetType();

        AssetFormTests.Drive(() => AssetModule.GroupProject("Phase1"), forms =>
        {
            var form = forms.OfType<frmAssetProjectGrouping>().SingleOrDefault();
            if (form == null) return false;
            // The click is posted rather than made directly, because Add opens a dialog that would
            // otherwise block this step.
            form.BeginInvoke(new Action(Item(form, "btnAdd").PerformClick));
            return true;
        }, forms =>
        {
            var rule = forms.OfType<frmAssetProjectCriteria>().SingleOrDefault();
            if (rule == null) return false;
            // The rule sets its field to Material, which the final assertion expects as the last
            // grouping.
            rule.Controls.Find("cmbField", true).Single().Text = "Material";
            Find<Button>(rule, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmAssetProjectGrouping>().Single();
            form.BeginInvoke(new Action(Item(form, "btnOption").PerformClick));
            return true;
        }, forms =>
        {
            var options = forms.OfType<frmAssetProjectOptions>().SingleOrDefault();
            if (options == null) return false;
            Find<TextBox>(options, "txtBudget").Text = "250000";
            Find<Button>(options, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmAssetProjectGrouping>().Single();
            form.BeginInvoke(new Action(form.Close));
            return true;
        }, HydraulicTests.Answer("Yes"));

        var saved = service.GetProjectManagementInfo(pipes, "Phase1");
        Assert.Equal(250000, saved.ProjectMaxBudget);
        Assert.Equal("Material", saved.Groupings.Last().Field);
    }

    [Fact]
    public void TheDraftRehabOfAnInspectionIsListed()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Sewer);
        // The draft file North.json holds two results and sits in the DraftRehab folder under the
        // sewer pipe data path. The grid should show one row per result.
        string folder = Path.Combine(AssetService.GetInstance().GetAssetDataPath((int)SewerAssetType.Pipe, true), "DraftRehab");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "North.json"), JsonConvert.SerializeObject(new[] { new DraftRehabResult { AssetID = "C1" }, new DraftRehabResult { AssetID = "C2" } }));

        // Called without Drive; the form is then looked up among the open forms.
        AssetModule.ShowPipeDraftRehab("North");

        var form = System.Windows.Forms.Application.OpenForms.OfType<frmPipeDraftRehab>().Single();
        Assert.Equal("Pipe Draft Rehab - North", form.Text);
        Assert.Equal(2, ((DevExpress.XtraGrid.Views.Grid.GridView)Find<DevExpress.XtraGrid.GridControl>(form, "grid").MainView).RowCount);
    }

    [Fact]
    public void TheSelectedPipesAreSavedUnderTheGivenName()
    {
        using var project = new RiskProject();
        var pipes = (ArcGIS.Desktop.Mapping.FeatureLayer)ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().Single(l => l.Name == "wPressurizedMain");
        // Only P2 is selected on the map before the selection is saved.
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => pipes.Select(new ArcGIS.Core.Data.QueryFilter { WhereClause = "FacilityID = 'P2'" })).Wait();
        var pane = DocWinData.Instance;
        pane.RefreshSavedSelectionsAndQueries();
        var click = typeof(DocWinData).GetMethod("btnSaveSelection_DropDownItemClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        string file = Path.Combine(project.Service.GetSavedSelectionPath(), "Mains.json");

        // The private drop-down handler is invoked with an item whose text is "New Selection ...",
        // the same as clicking that menu entry.
        AssetFormTests.Drive(() => click.Invoke(pane, new object[] { null!, new ToolStripItemClickedEventArgs(new ToolStripMenuItem("New Selection ...")) }), forms =>
        {
            var form = forms.OfType<frmCreateSelection>().SingleOrDefault();
            if (form == null) return false;
            form.Controls.Find("txtName", true).Single().Text = "Mains";
            Find<Button>(form, "okButton").PerformClick();
            return true;
        }, forms => File.Exists(file));

        Assert.Equal(new[] { "P2" }, project.Service.GetSelectionInfo("Mains").GetAssetIDs(RiskProject.PipeType));
    }

    [Fact]
    public void ANewGraphWorkspaceIsSavedUnderTheGivenName()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Water);
        var service = AssetService.GetInstance();

        // The task is discarded on purpose; the next step waits for CurrentWorkspace to appear
        // instead.
        AssetFormTests.Drive(() => _ = GraphWorkspaceService.OpenNewWorkspaceAsync(), forms =>
        {
            var workspace = GraphWorkspaceService.CurrentWorkspace;
            if (workspace == null) return false;
            workspace.BeginInvoke(new Action(Item(workspace, "btnSaveAs").PerformClick));
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmCreateSavedWorkspace>().SingleOrDefault();
            if (form == null) return false;
            form.Controls.OfType<ComboBox>().Single().Text = "Desk";
            // The OK button is found by its text, where "&" marks the access key.
            form.Controls.OfType<Button>().Single(b => b.Text == "&OK").PerformClick();
            return true;
        }, forms => service.GetSavedWorkspaceInfo("Desk") != null);

        GraphWorkspaceService.CurrentWorkspace?.Close();
        Assert.Equal("Desk", service.GetSavedWorkspaceInfo("Desk").Name);
    }

    [Fact]
    public void ARenamedPressureZoneIsRenamedInTheLinksOfTheOtherZones()
    {
        using var project = new RiskProject();
        // A ModelService is constructed only when GetInstance returns null.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // High holds P1 and Low holds P3. P2 is Low's inbound link from High, so renaming High
        // must also update that link's FromZone.
        Assert.True(project.Service.SavePZAInfoToDB(new PZAInfo { Zones = new()
        {
            new ZoneInfo { Name = "High", Links = new() { "P1" } },
            new ZoneInfo { Name = "Low", Links = new() { "P3" }, InboundLinks = new() { new ZoneLink { AssetId = "P2", FromZone = "High", ToZone = "Low" } } }
        } }));

        AssetFormTests.Drive(AssetModule.LuanchPressureZoneAnalysis, forms =>
        {
            var form = forms.OfType<frmPressureZoneAnalysis>().SingleOrDefault();
            if (form == null) return false;
            form.BeginInvoke(new Action(Item(form, "btnRename").PerformClick));
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmChangeName>().SingleOrDefault();
            if (form == null) return false;
            form.Controls.Find("txtName", true).Single().Text = "Upper";
            Find<Button>(form, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmPressureZoneAnalysis>().Single();
            form.BeginInvoke(new Action(form.Close));
            // Answering "Yes" when the analysis form closes saves the renamed zones.
            return true;
        }, HydraulicTests.Answer("Yes"));

        var zones = project.Service.GetPZAInfo().Zones;
        Assert.Equal(new[] { "Upper", "Low" }, zones.Select(z => z.Name));
        Assert.Equal("Upper", zones[1].InboundLinks.Single().FromZone);
    }

    [Fact]
    public void AStepAddedToTheDecisionTreeIsSavedWithTheRehabPlan()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveRehabInfoToDB(RiskProject.PipeType, RiskProject.LargePipesReplaced("RR")));

        AssetFormTests.Drive(() => AssetModule.EditRehabInfo("RR"), forms =>
        {
            var form = forms.OfType<Rehab.frmAssetDecisionTree>().SingleOrDefault();
            if (form == null) return false;
            form.BeginInvoke(new Action(Find<Button>(form, "btnAdd").PerformClick));
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmAssetRehabAddBranch>().SingleOrDefault();
            if (form == null) return false;
            form.Controls.Find("txtID", true).Single().Text = "Reline";
            // With IsAction checked, the new step Reline must be stored as an action.
            Find<DevExpress.XtraEditors.CheckEdit>(form, "chkIsAction").Checked = true;
            Find<Button>(form, "btnOK").PerformClick();
            return true;
        }, forms =>
        {
            var form = forms.OfType<Rehab.frmAssetDecisionTree>().Single();
            Find<Button>(form, "btnSave").PerformClick();
            form.Close();
            return true;
        });

        Assert.True(project.Service.GetRehabInfo(RiskProject.PipeType, "RR").RehabProcesses.Single(p => p.ID == "Reline").IsAction);
    }

    /// <summary>
    /// The data tree opens the (empty) tree RR; the user adds the actions Replace (2) and
    /// No Action (3), then step 1 "Diameter > 200?" on the registered pipe layer with Yes to 2 and
    /// No to 3, runs the tree and saves the plans.
    /// </summary>
    [Fact]
    public void ATreeBuiltInTheAddBranchDialogRunsToAPlanPerMain()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveRehabInfoToDB(RiskProject.PipeType, new RehabInfo { Name = "RR" }));
        // Clicks Add only when the tree is open and no add-branch dialog is still showing. This
        // keeps the previous dialog from being mistaken for the new one.
        Func<Form[], bool> add = forms =>
        {
            var tree = forms.OfType<Rehab.frmAssetDecisionTree>().SingleOrDefault();
            if (tree == null || forms.OfType<frmAssetRehabAddBranch>().Any()) return false;
            tree.BeginInvoke(new Action(Find<Button>(tree, "btnAdd").PerformClick));
            return true;
        };
        // Builds a step that fills the add-branch dialog, then sets its ID and presses OK. If fill
        // returns false, the step waits and fills again on a later pass.
        Func<Form[], bool> Step(string id, Func<frmAssetRehabAddBranch, bool> fill) => forms =>
        {
            var form = forms.OfType<frmAssetRehabAddBranch>().SingleOrDefault();
            if (form == null || !fill(form)) return false;
            form.Controls.Find("txtID", true).Single().Text = id;
            Find<Button>(form, "btnOK").PerformClick();
            return true;
        };
        bool Action(frmAssetRehabAddBranch form, string action)
        {
            Find<DevExpress.XtraEditors.CheckEdit>(form, "chkIsAction").Checked = true;
            Find<DevExpress.XtraEditors.ComboBoxEdit>(form, "cmbAction").SelectedItem = action;
            return true;
        }
        string shown = null;

        // The actions 2 and 3 are added first so that step 1 can name them in its Yes and No
        // boxes.
        AssetFormTests.Drive(() => AssetModule.EditRehabInfo("RR"),
            add, Step("2", form => Action(form, "Replace")),
            add, Step("3", form => Action(form, "No Action")),
            add, Step("1", form =>
            {
                var filter = Find<DevExpress.XtraEditors.FilterControl>(form, "filterAdvancedQuery");
                // The registered pipe layer's fields are offered for the Attribute source.
                var source = Find<DevExpress.XtraEditors.ComboBoxEdit>(form, "cmbDataSource");
                // Switching the source returns false so the next pass sees the field list for the
                // Attribute source.
                if (source.SelectedIndex != (int)DataSourceType.Attribute) { source.SelectedIndex = (int)DataSourceType.Attribute; return false; }
                if (!filter.FilterColumns.Any(c => c.FieldName == "Diameter")) return false;
                form.Controls.Find("txtDescription", true).Single().Text = "Diameter > 200?";
                // The field is picked first (which clears the clause's value), then the value typed.
                foreach (string clause in new[] { "[Diameter] > 0", "[Diameter] > 200" })
                {
                    // Each clause is typed into the filter's inner text box and applied as text.
                    filter.Controls.OfType<TextBox>().Single().Text = clause;
                    filter.ApplyText();
                }
                Find<ComboBox>(form, "cmbYes").Text = "2";
                Find<ComboBox>(form, "cmbNo").Text = "3";
                return true;
            }),
            forms =>
            {
                var tree = forms.OfType<Rehab.frmAssetDecisionTree>().SingleOrDefault();
                if (tree == null || forms.OfType<frmAssetRehabAddBranch>().Any()) return false;
                // The root node's text combines the step ID with its description.
                shown = Find<TreeView>(tree, "treeProcesses").Nodes[0].Text;
                Find<Button>(tree, "btnRun").PerformClick();
                return true;
            },
            forms =>
            {
                var report = forms.OfType<Report.frmAssetDetailReport>().SingleOrDefault();
                if (report == null) return false;
                report.Close();
                var tree = forms.OfType<Rehab.frmAssetDecisionTree>().Single();
                Find<Button>(tree, "btnSave").PerformClick();
                tree.Close();
                return true;
            });

        Assert.Equal("1: Diameter > 200?", shown);
        var plans = project.Service.GetRehabInfo(RiskProject.PipeType, "RR").RehabPlans;
        // P1 is 100 mm, not over 200, so it takes No to 3, "No Action". P2 (300 mm) and P3 (600
        // mm) take Yes to 2, "Replace".
        Assert.Equal(new[] { ("P1", "No Action"), ("P2", "Replace"), ("P3", "Replace") }, plans.Select(p => (p.AssetId, p.Action)).OrderBy(p => p.AssetId));
    }

    /// <summary>On a sewer network a step can be a special query whose rehab methods are picked in the value builder.</summary>
    [Fact]
    public void ASpecialQueryStepKeepsTheRehabMethodsPickedInTheValueBuilder()
    {
        using var project = InspectionGraphFormTests.SewerSurvey();
        string picked = null!;

        AssetFormTests.Drive(() => AssetModule.EditRehabInfo("RR"), forms =>
        {
            var form = forms.OfType<Rehab.frmAssetDecisionTree>().SingleOrDefault();
            if (form == null) return false;
            form.BeginInvoke(new Action(Find<Button>(form, "btnAdd").PerformClick));
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmAssetRehabAddBranch>().SingleOrDefault();
            if (form == null) return false;
            form.Controls.Find("txtID", true).Single().Text = "Rehabs";
            Find<DevExpress.XtraEditors.ComboBoxEdit>(form, "cmbDataSource").SelectedIndex = (int)DataSourceType.SpecialQuery;
            Find<ComboBox>(form, "cmbSQType").SelectedIndex = (int)SpecialQuery.RehabCount;
            form.BeginInvoke(new Action(Find<Button>(form, "btnSQValueTypeBuilder").PerformClick));
            return true;
        }, forms =>
        {
            var builder = forms.OfType<frmSpecialQueryValueBuilder>().SingleOrDefault();
            if (builder == null) return false;
            // Checks the second value, which should show in the text box as "Lining".
            Find<CheckedListBox>(builder, "lstValues").SetItemChecked(1, true);
            Find<Button>(builder, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            // Waits until the builder has closed before reading the value it wrote back.
            if (forms.OfType<frmSpecialQueryValueBuilder>().Any()) return false;
            var form = forms.OfType<frmAssetRehabAddBranch>().Single();
            picked = Find<TextBox>(form, "txtSQValueType").Text;
            Find<Button>(form, "btnOK").PerformClick();
            return true;
        }, forms =>
        {
            var form = forms.OfType<Rehab.frmAssetDecisionTree>().Single();
            Find<Button>(form, "btnSave").PerformClick();
            form.Close();
            return true;
        });

        Assert.Equal("Lining", picked);
        // The plan is read back under the active asset type of the sewer survey project.
        var query = project.Service.GetRehabInfo(project.Service.AssetRegInfo.GetActiveAssetType(), "RR").RehabProcesses.Single(p => p.ID == "Rehabs").QueryInfo;
        Assert.Equal((DataSourceType.SpecialQuery, SpecialQuery.RehabCount, "Lining"), (query.DataSourceType, query.SQType, query.SQValueType));
    }

    [Fact]
    public void TheDecisionPathOfAPlanIsShownFromTheRunsReport()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveRehabInfoToDB(RiskProject.PipeType, RiskProject.LargePipesReplaced("RR")));
        string[] path = null!;

        AssetFormTests.Drive(() => AssetModule.EditRehabInfo("RR"), forms =>
        {
            var form = forms.OfType<Rehab.frmAssetDecisionTree>().SingleOrDefault();
            if (form == null) return false;
            Find<Button>(form, "btnRun").PerformClick();
            return true;
        }, forms =>
        {
            var report = forms.OfType<Report.frmAssetDetailReport>().SingleOrDefault();
            if (report == null) return false;
            report.BeginInvoke(new Action(Item(report, "btnPath").PerformClick));
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmAssetRehabPath>().SingleOrDefault();
            if (form == null) return false;
            // Each row is turned into the form title followed by the row's second column.
            path = form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => form.Text + ": " + i.SubItems[1].Text).ToArray();
            form.Close();
            return true;
        });

        // P2 passes step 1 and goes to step 2, so its path is 1 then 2.
        Assert.Equal(new[] { "Decision Path - P2: 1", "Decision Path - P2: 2" }, path);
    }

    [Fact]
    public void AProjectRemovedInTheGroupReportIsRemovedFromTheSavedGrouping()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Water);
        var service = AssetService.GetInstance();
        int pipes = service.AssetRegInfo.GetPipeAssetType();
        // Saves a grouping with two projects, North and South. The report's remove should leave
        // only South.
        Assert.True(service.SaveProjectManagementInfoToDB(pipes, new ProjectManagementInfo { Name = "Phase1", Projects = new() { new ProjectContainer { Name = "North" }, new ProjectContainer { Name = "South" } } }));

        AssetFormTests.Drive(() => AssetModule.LuanchProjectGroupReport("Phase1"), RiskGroupingTests.CloseFinishedProgress, forms =>
        {
            var report = forms.OfType<Report.frmProjectGroupReport>().SingleOrDefault();
            if (report == null) return false;
            report.BeginInvoke(new Action(Item(report, "btnRemoveProject").PerformClick));
            return true;
        }, HydraulicTests.Answer("Yes"), forms =>
        {
            var report = forms.OfType<Report.frmProjectGroupReport>().Single();
            report.BeginInvoke(new Action(report.Close));
            return true;
        });

        Assert.Equal("South", service.GetProjectManagementInfo(pipes, "Phase1").Projects.Single().Name);
    }

    [Fact]
    public void ThePipesOfASavedSelectionBecomeACalibrationGroup()
    {
        using var project = new RiskProject();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // The active water model holds P1 and P2. Only P2 is in the saved selection below.
        ModelService.GetInstance().ModelInfo = new Core.Water.WaterModelInfo { Pipes = new() { new Core.Water.Pipe { AssetId = "P1" }, new Core.Water.Pipe { AssetId = "P2", Roughness = 120 } } };
        var selection = new SelectionInfo(true);
        selection.SetAssetSelection(RiskProject.PipeType, new() { (2, "P2") });
        selection.SaveData(Path.Combine(project.Service.GetSavedSelectionPath(), "Mains.json"));
        // AutoRun is off so that editing the calibration doesn't start a run.
        Assert.True(project.Service.SaveWaterCalibrationInfo(new Core.Calibration.WaterCalibrationInfo { Name = "Summer", Options = new() { AutoRun = false } }));

        HydraulicTests.RunModal(() => CalibUtl.EditWaterCalibration("Summer", false), forms =>
        {
            var form = forms.OfType<frmEditWaterCal>().SingleOrDefault();
            if (form == null) return false;
            form.BeginInvoke(new Action(Item(form, "btnGrouping").PerformClick));
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmWaterCalGroup>().SingleOrDefault();
            if (form == null || !form.Visible) return false;
            // mnuGroupBySelection sits inside a drop-down, so the search goes through the
            // DropDownItems of every strip item.
            form.BeginInvoke(new Action(AllStrips(form).SelectMany(s => s.Items.OfType<ToolStripDropDownItem>()).SelectMany(i => i.DropDownItems.Cast<ToolStripItem>()).Single(i => i.Name == "mnuGroupBySelection").PerformClick));
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmSelectSavedSelection>().SingleOrDefault();
            if (form == null) return false;
            // Checks the first entry, which is the only saved selection, "Mains".
            form.Controls.Find("lstSelections", true).OfType<CheckedListBox>().Single().SetItemChecked(0, true);
            Find<Button>(form, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmWaterCalGroup>().Single();
            form.BeginInvoke(new Action(form.Close));
            return true;
        }, forms =>
        {
            // Waits until the group form has closed before closing the calibration editor.
            if (forms.OfType<frmWaterCalGroup>().Any()) return false;
            var form = forms.OfType<frmEditWaterCal>().Single();
            form.BeginInvoke(new Action(form.Close));
            return true;
        }, HydraulicTests.Answer("Yes"));

        var group = project.Service.GetWaterCalibrationInfo("Summer").AssetGroupInfo.PipeGroups.Single();
        // Each selected pipe should be grouped under the selection's name, so P2 ends up in group
        // "Mains".
        Assert.Equal(("P2", "Mains"), (group.AssetId, group.Group));
    }
}
