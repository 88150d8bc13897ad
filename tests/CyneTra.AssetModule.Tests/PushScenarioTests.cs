/*
 * Drives the form that pushes the active scenario's changes to other scenarios, using a temporary
 * project folder. Each test creates a Child scenario from Base with ScenarioService, saves Child's
 * own model data, and sets a differing model on ModelService as the active base. It then checks
 * Child in the form's tree and posts a click on a toolbar button. After answering Yes to the
 * confirmation, it waits until Child's stored data shows the change and closes the form. The
 * constructor points the shared services at the folder, and Dispose clears that shared state so
 * the next test in the collection starts fresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Water;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Pushing the active scenario's changes to its scenarios, as the data pane's menu does.</summary>
[Collection("AssetModule")]
public sealed class PushScenarioTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own GUID-named folder, so its Base.inp and scenario data don't
    /// collide with another test's; Dispose deletes it.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "cynetra-push-" + Guid.NewGuid().ToString("N"));

    public PushScenarioTests()
    {
        TestBootstrapper.Start();
        Directory.CreateDirectory(folder);
        // The project key is an .aprx path inside the folder, and the project path is a Site entry
        // under the same folder.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(folder, "Site.aprx"));
        ProjectService.GetInstance().SetProjectPath(folder + "\\Site");
        AssetService.GetInstance().AssetRegInfo = new Core.Info.AssetRegInfo { AssetDataPath = folder, AssetCategory = Core.Common.AssetCategory.Water };
        // The new instance isn't stored here; later calls read it back through GetInstance, and an
        // existing instance is reused across the collection.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
    }

    public void Dispose()
    {
        // Only forms from the add-in's assembly are disposed. ToArray takes a copy first because
        // disposing a form changes OpenForms while it is being enumerated.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
        // Clearing the active model and the registration keeps this test's state from reaching the
        // next test; SWMMModelInfo is cleared by the sewer tests' own finally blocks instead.
        ModelService.GetInstance().ModelInfo = null;
        AssetService.GetInstance().AssetRegInfo = null;
        // A failed delete, such as a file still held open, is ignored so cleanup can't fail the
        // test.
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }

    [Fact]
    public void TheBasesMovedJunctionIsPushedToTheCheckedScenario()
    {
        var service = AssetService.GetInstance();
        // Base gets an input file holding only a title section.
        File.WriteAllText(Path.Combine(folder, "Base.inp"), "[TITLE]\nBase network\n");
        // Child's saved J1 sits at X = 1, so a push that copies geometry shows up as X changing to
        // 5.
        Assert.True(new ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Child").Success);
        Assert.True(service.SaveScenarioData(service.GetScenarioInfo("Child"), new WaterModelInfo { Junctions = new() { new Junction { AssetId = "J1", X = 1 } } }));
        // The base, the active scenario, moved J1.
        ModelService.GetInstance().ModelInfo = new WaterModelInfo { Junctions = new() { new Junction { AssetId = "J1", X = 5 } } };

        // Three steps: check Child and the geometry box and post the push; answer Yes; then wait
        // for Child's stored J1 to reach X = 5 before closing the form.
        AssetFormTests.Drive(ScenarioUtl.PushChangeToScenarios, forms =>
        {
            var form = forms.OfType<frmPushChangeToScenarios>().SingleOrDefault();
            if (form == null) return false;
            // Nodes.Find searches every level of the tree for the key Child, and Single requires
            // exactly one match.
            form.Controls.Find("treeScenario", true).OfType<TreeView>().Single().Nodes.Find("Child", true).Single().Checked = true;
            form.Controls.Find("chkUpdateGeometry", true).OfType<CheckBox>().Single().Checked = true;
            var push = form.Controls.Find("toolStrip2", true).OfType<ToolStrip>().Single().Items["btnPush"];
            // Posted: clicked inside this step, its confirmation box would wait on a stopped timer.
            form.BeginInvoke(new Action(push.PerformClick));
            return true;
        }, HydraulicTests.Answer("Yes"), forms =>
        {
            // Returns false until the push has been written, so the form is closed only after the
            // push has finished.
            if (service.OpenModelInfo("Child").Junctions.Single().X != 5) return false;
            var form = forms.OfType<frmPushChangeToScenarios>().Single();
            form.BeginInvoke(new Action(form.Close));
            return true;
        });

        // Read again after the form has closed, to confirm that closing did not undo the pushed X.
        Assert.Equal(5, service.OpenModelInfo("Child").Junctions.Single().X);
    }

    [Fact]
    public void OnlyTheFieldsStoredAsCheckedArePushed()
    {
        var service = AssetService.GetInstance();
        File.WriteAllText(Path.Combine(folder, "Base.inp"), "[TITLE]\nBase network\n");
        Assert.True(new ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Child").Success);
        Assert.True(service.SaveScenarioData(service.GetScenarioInfo("Child"), new WaterModelInfo { Junctions = new() { new Junction { AssetId = "J1", Demand1 = 1 } } }));
        // Demand10 alone was checked last time; Demand1 is a part of its name.
        var push = new Core.Info.ScenarioPushInfo { UpdateFields = true };
        // Only the first selected-field slot is set. Demand1 is a prefix of Demand10, so matching
        // by substring would also push Demand1, while matching by whole name pushes only Demand10.
        push.SelectedFields[0] = "Demand10";
        // This step checks no field itself, so the form has to pick up this stored choice when it
        // opens.
        Assert.True(service.SaveScenarioPushInfoToDB(push));
        ModelService.GetInstance().ModelInfo = new WaterModelInfo { Junctions = new() { new Junction { AssetId = "J1", Demand1 = 5, Demand10 = 7 } } };

        AssetFormTests.Drive(ScenarioUtl.PushChangeToScenarios, forms =>
        {
            var form = forms.OfType<frmPushChangeToScenarios>().SingleOrDefault();
            if (form == null) return false;
            form.Controls.Find("treeScenario", true).OfType<TreeView>().Single().Nodes.Find("Child", true).Single().Checked = true;
            // No update box is checked here, so whatever gets pushed comes from the stored push
            // info alone.
            form.BeginInvoke(new Action(form.Controls.Find("toolStrip2", true).OfType<ToolStrip>().Single().Items["btnPush"].PerformClick));
            return true;
        }, HydraulicTests.Answer("Yes"), forms =>
        {
            // Waits until Demand10 has reached the base's 7.
            if (service.OpenModelInfo("Child").Junctions.Single().Demand10 != 7) return false;
            var form = forms.OfType<frmPushChangeToScenarios>().Single();
            form.BeginInvoke(new Action(form.Close));
            return true;
        });

        // Demand1 keeps Child's 1 and not the base's 5, which proves the unchecked field was left
        // alone.
        Assert.Equal(1, service.OpenModelInfo("Child").Junctions.Single().Demand1);
    }

    [Fact]
    public void TheBasesSewerPollutantRulesAndRunOptionsArePushedToTheCheckedScenario()
    {
        var service = AssetService.GetInstance();
        // Switching the category to Sewer makes the scenario data SWMM models, as the
        // OpenSWMMModelInfo reads below expect.
        service.AssetRegInfo = new Core.Info.AssetRegInfo { AssetDataPath = folder, AssetCategory = Core.Common.AssetCategory.Sewer };
        File.WriteAllText(Path.Combine(folder, "Base.inp"), "[TITLE]\nBase network\n");
        Assert.True(new ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Child").Success);
        Assert.True(service.SaveScenarioData(service.GetScenarioInfo("Child"), new Core.SWMM.SWMMModelInfo { Junctions = new() { new Core.SWMM.Junction { AssetId = "J1" } } }));
        // The base, the active scenario, has a pollutant, a rule and run options of its own.
        ModelService.GetInstance().SWMMModelInfo = new Core.SWMM.SWMMModelInfo
        {
            Junctions = new() { new Core.SWMM.Junction { AssetId = "J1" } },
            Pollutants = new() { new Editor.SWMM.Pollutant { AssetId = "TSS", Units = "UG/L" } },
            RuleBasedControls = "RULE R1\nIF NODE J1 DEPTH > 1\nTHEN PUMP P1 STATUS = ON",
            OptionSimulation = new Core.SWMM.OptionSimulation { OptionGeneral = new Core.SWMM.OptionGeneral { FlowUnit = Core.SWMM.SWMMFlowUnit.LPS } }
        };
        // The finally block clears the sewer model, which Dispose doesn't reset.
        try
        {
            AssetFormTests.Drive(ScenarioUtl.PushChangeToScenarios, forms =>
            {
                var form = forms.OfType<frmPushChangeToScenarios>().SingleOrDefault();
                if (form == null) return false;
                form.Controls.Find("treeScenario", true).OfType<TreeView>().Single().Nodes.Find("Child", true).Single().Checked = true;
                // The non-asset box selects what Child lacks: pollutants, rule-based controls and
                // run options.
                form.Controls.Find("chkUpdateNonAsset", true).OfType<CheckBox>().Single().Checked = true;
                var push = form.Controls.Find("toolStrip2", true).OfType<ToolStrip>().Single().Items["btnPush"];
                form.BeginInvoke(new Action(push.PerformClick));
                return true;
            }, HydraulicTests.Answer("Yes"), forms =>
            {
                // Comparing with != true treats a null list like an empty one, so the wait lasts
                // until at least one pollutant is stored.
                if (service.OpenSWMMModelInfo("Child").Pollutants?.Any() != true) return false;
                var form = forms.OfType<frmPushChangeToScenarios>().Single();
                form.BeginInvoke(new Action(form.Close));
                return true;
            });

            var child = service.OpenSWMMModelInfo("Child");
            Assert.Equal("UG/L", child.Pollutants.Single(p => p.AssetId == "TSS").Units);
            Assert.Contains("RULE R1", child.RuleBasedControls);
            Assert.Equal(Core.SWMM.SWMMFlowUnit.LPS, child.OptionSimulation.OptionGeneral.FlowUnit);
        }
        finally
        {
            ModelService.GetInstance().SWMMModelInfo = null;
        }
    }

    [Fact]
    public void CloningASewerScenarioCopiesTheInflowsOfItsStorages()
    {
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new Core.Info.AssetRegInfo { AssetDataPath = folder, AssetCategory = Core.Common.AssetCategory.Sewer };
        File.WriteAllText(Path.Combine(folder, "Base.inp"), "[TITLE]\nBase network\n");
        Assert.True(new ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Child").Success);
        // Base and Child share the storage twin set "S", so the storages themselves are not cloned.
        var scenarios = service.GetScenarioInfos();
        // Every scenario gets the same storage alternative S, so a clone copies the storages'
        // inflows and not the storages themselves.
        foreach (var scenario in scenarios) scenario.AlternativeInfo[(int)Core.Info.SewerAlternativeType.Storage] = new Core.Info.AlternativeInfo((int)Core.Info.SewerAlternativeType.Storage, "S") { IsWater = false };
        Assert.True(service.SaveScenarioInfoToDB(scenarios));
        Assert.True(service.SaveScenarioData(service.GetScenarioInfo("Child"), new Core.SWMM.SWMMModelInfo { Storages = new() { new Core.SWMM.Storage { AssetId = "S1" } } }));
        // The base, the active scenario, gives S1 a dry weather inflow.
        ModelService.GetInstance().SWMMModelInfo = new Core.SWMM.SWMMModelInfo
        {
            Storages = new() { new Core.SWMM.Storage { AssetId = "S1", Inflows = new Editor.SWMM.Inflow { DWFs = new() { new Editor.SWMM.DWF { Base = 2.5 } } } } }
        };
        try
        {
            AssetFormTests.Drive(ScenarioUtl.PushChangeToScenarios, forms =>
            {
                var form = forms.OfType<frmPushChangeToScenarios>().SingleOrDefault();
                if (form == null) return false;
                form.Controls.Find("treeScenario", true).OfType<TreeView>().Single().Nodes.Find("Child", true).Single().Checked = true;
                // Clicks btnClone here, where the other tests use btnPush.
                form.BeginInvoke(new Action(form.Controls.Find("toolStrip2", true).OfType<ToolStrip>().Single().Items["btnClone"].PerformClick));
                return true;
            }, HydraulicTests.Answer("Yes"), forms =>
            {
                // This step only waits for the form to be present after Yes and then closes it;
                // Child is read once Drive returns.
                if (!forms.OfType<frmPushChangeToScenarios>().Any()) return false;
                var form = forms.OfType<frmPushChangeToScenarios>().Single();
                form.BeginInvoke(new Action(form.Close));
                return true;
            });

            // The null-conditional chain turns a missing inflow into a failed equality against
            // null rather than a NullReferenceException.
            Assert.Equal(2.5, service.OpenSWMMModelInfo("Child").Storages.Single().Inflows?.DWFs?.Single().Base);
        }
        finally
        {
            ModelService.GetInstance().SWMMModelInfo = null;
        }
    }
}
