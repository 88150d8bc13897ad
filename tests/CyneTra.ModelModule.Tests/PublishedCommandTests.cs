/*
 * Publishes commands through ModelService's event aggregator, as other parts of the program do,
 * and drives the forms those commands open. Wire subscribes ModelModule.RunModelCmd to
 * OnModelCmdEvent once per aggregator instance and remembers that instance in a static field. Any
 * test that publishes, or opens a form that publishes, must therefore call Wire or Publish first.
 * The tests cover a surge pump curve, a conduit cross-section edited through its UITypeEditor with
 * a stub editor service, running every sewer scenario in turn, rule alternatives, the comparison
 * form's twin button and the map redraw when the scenario changes.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// Commands other parts publish through the model service, as they reach the ModelModule
/// dispatcher, and the cross-section editor a conduit's property opens.
/// </summary>
public class PublishedCommandTests
{
    /// <summary>
    /// The aggregator the dispatcher was last subscribed to; a different aggregator instance makes
    /// Wire subscribe again.
    /// </summary>
    static object? wired;

    /// <summary>Publishes the command as the program does, the dispatcher subscribed as the module subscribes it.</summary>
    public static ModelCmdInfo Publish(ModelCmdInfo command)
    {
        Wire();
        // The same command object is returned, so the caller can read fields the handler writes
        // back into it, such as ID.
        ModelService.GetInstance().RunModelCmd(command);
        return command;
    }

    /// <summary>The dispatcher subscribed as the module subscribes it, for commands a form publishes.</summary>
    public static void Wire()
    {
        var events = ModelService.GetInstance().EventAggregator;
        // This is a reference comparison; subscribing again to the same aggregator would add a
        // second subscription, so each command would be handled twice.
        if (wired != events) events.GetEvent<OnModelCmdEvent>().Subscribe(ModelModule.RunModelCmd);
        wired = events;
    }

    [Fact]
    public void TheSurgeModelsNewPumpCurveIsMadeFromItsPointsAndItsIdHandedBack()
    {
        var project = WaterProject.Opened();
        // Curves may be null on a fresh model, and the new curve needs a list to be added to.
        project.Model.Curves ??= new();
        // Assigned inside Drive, so after the dialogs close the test can check the ID written back
        // to the published command.
        ModelCmdInfo? command = null;

        // As the surge model editor's new-curve button publishes it.
        Drive(() => command = Publish(new ModelCmdInfo { ModelCmdType = ModelCmdType.Pump, ID = "", DataObject = new[] { new[] { 0f, 1f }, new[] { 5f, 0.5f } }, SubType = 4 }),
            Click("frmCreateAsset", edit: f => SetText(f, "txtID", "PC1")),
            On("frmSurgePumpOpCurve", f => { Press(f, "btnSave"); f.Close(); }));

        Assert.Equal("PC1", command!.ID);
        var curve = project.Model.Curves.Single(c => c.ID == "PC1");
        // Type 4 is the command's SubType, and Values[1] is the second point, (5, 0.5).
        Assert.Equal(((WaterCurveType)4, 5f, 0.5f), (curve.Type, curve.Values[1][0], curve.Values[1][1]));
    }

    [Fact]
    public void AConduitsCrossSectionTakesTheShapeAndSizesEnteredInItsEditor()
    {
        // G1 starts at 1, so the last assertion can show that the conduit's own section is left
        // unchanged.
        var conduit = new CyneTra.Core.SWMM.Conduit { XSection = new XSection { G1 = 1 } };
        var property = TypeDescriptor.GetProperties(conduit)["XSection"]!;
        object? edited = null;

        // EditValue gets a null context and EditorHost as its provider; the edited section comes
        // back as its return value.
        Drive(() => edited = ((UITypeEditor)property.GetEditor(typeof(UITypeEditor))).EditValue(null, new EditorHost(), conduit.XSection),
            Click("frmXSection", edit: f =>
            {
                var shapes = Field<ListView>(f, "listView1");
                // The selection is cleared first so that only RECT_OPEN is selected; the item
                // index is the enum's value.
                shapes.SelectedItems.Clear();
                shapes.Items[(int)XsectType.RECT_OPEN].Selected = true;
                SetText(f, "txtG1", "2.5");
                SetText(f, "txtG2", "4");
                // cmbBarrel is set through its text, and the assertion expects it as 2 barrels.
                SetText(f, "cmbBarrel", "2");
            }));

        var section = Assert.IsType<XSection>(edited);
        Assert.Equal((XsectType.RECT_OPEN, 2.5, 4.0, 2), (section.Shape, section.G1, section.G2, section.Barrels));
        // The conduit's own section changes only when the grid stores the value handed back.
        Assert.Equal(1, conduit.XSection.G1);
    }

    [Fact]
    public void TheSewerScenarioDesignersRunAllRunsEachScenarioInTurnAndKeepsTheActiveOne()
    {
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        var service = AssetService.GetInstance();
        // Wet is created from Base, then given its own data below.
        Assert.True(new CyneTra.AssetModule.ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Wet").Success);
        // The wet scenario's conduit is longer.
        string error = "";
        // Base.inp is read into a model info, with any load error written to error; its one
        // conduit is lengthened to 777 and saved as Wet's data.
        var wet = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(Path.Combine(project.Folder, "Base.inp"), ref error);
        wet.Conduits.Single().Length = 777;
        Assert.True(service.SaveScenarioData(service.GetScenarioInfo("Wet"), wet));
        // The active model info is kept so the test can check that the same object is active after
        // all runs.
        var active = ModelService.GetInstance().SWMMModelInfo;
        Wire();
        // A run counts for a scenario when a message starts with "Run " and ends with that
        // scenario's quoted name.
        bool Ran(string scenario) => project.Messages.Any(m => m.Description.StartsWith("Run ") && m.Description.EndsWith("scenario '" + scenario + "'."));

        string before = service.AssetRegInfo.ActiveScenario;
        // Run All is clicked through BeginInvoke so the handler returns before the click runs,
        // letting Answer reply Yes to its prompt. The form is closed only when Wet has run and the
        // active scenario is again the one captured in before.
        Drive(() =>
            {
                var designer = new CyneTra.AssetModule.SWMM.frmSWMMScenarioDesigner();
                Assert.True(designer.Init(service.GetScenarioInfos()));
                designer.ShowDialog();
            },
            On("frmSWMMScenarioDesigner", f => f.BeginInvoke(new Action(Field<ToolStrip>(f, "toolStrip2").Items["btnRunAll"].PerformClick))),
            Answer("Yes"),
            On("frmSWMMScenarioDesigner", f => f.Close(), ready: f => Ran("Wet") && service.AssetRegInfo.ActiveScenario == before));

        // One run after the other: each scenario's run has ended (successful, or failed where the
        // engine stand-in takes no Windows path) before the next one starts.
        var runs = project.Messages.Select(m => m.Description).Where(d => d.Contains("scenario '"))
            .Select(d => (d.StartsWith("Running") ? "start " : "end ") + d.Split('\'')[1]);
        // Each message naming a scenario becomes "start" (Running…) or "end" plus the name; the
        // expected order proves the runs do not overlap.
        Assert.Equal(new[] { "start Base", "end Base", "start Wet", "end Wet" }, runs);
        Assert.Contains("Run was successful on scenario 'Base'.", project.Text);
        // Each scenario's own twin was written for its run, and the active one is back.
        Assert.Contains("777", File.ReadAllText(Path.Combine(project.Folder, "Wet", "model.inp")));
        Assert.DoesNotContain("777", File.ReadAllText(Path.Combine(project.Folder, "Base.inp")));
        // Same, not Equal: the original model info object must be restored.
        Assert.Same(active, ModelService.GetInstance().SWMMModelInfo);
    }

    [Theory]
    [InlineData(true, "frmAlternativeSet", "frmRuleControl")]
    [InlineData(false, "frmSWMMAlternativeSet", "frmSWMMRuleControl")]
    public void ARuleTwinSetsAttributesOpenItsRulesInTheRuleEditorAndKeepTheEdit(bool water, string twinSets, string editor)
    {
        var project = water ? WaterProject.Opened() : WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        var service = AssetService.GetInstance();
        // The rule file of the Night alternative is written with RULE R1, which the editor must
        // show when it opens.
        string file = service.GetAlternativeFile(water ? (int)CyneTra.Core.Info.WaterAlternativeType.Rule : (int)CyneTra.Core.Info.SewerAlternativeType.Rule, "Night");
        File.WriteAllText(file, "RULE R1");
        Wire();

        Drive(() =>
            {
                Form form = water ? new CyneTra.AssetModule.frmAlternativeSet() : new CyneTra.AssetModule.SWMM.frmSWMMAlternativeSet();
                Assert.True(water ? ((CyneTra.AssetModule.frmAlternativeSet)form).Init() : ((CyneTra.AssetModule.SWMM.frmSWMMAlternativeSet)form).Init());
                form.ShowDialog();
            },
            On(twinSets, f =>
            {
                var tree = Field<TreeView>(f, "tree");
                tree.SelectedNode = tree.Nodes["Rule"].Nodes.Cast<TreeNode>().Single(n => n.Text == "Night");
                // The click goes through BeginInvoke so the rule editor it opens can be handled by
                // the next handler.
                f.BeginInvoke(new Action(Field<ToolStripButton>(f, "btnTwinAttribute").PerformClick));
            }),
            On(editor, f =>
            {
                Assert.Equal("RULE R1", Field<System.Windows.Forms.Control>(f, "txtControls").Text);
                SetText(f, "txtControls", "RULE R2");
                Press(f, "btnSave");
                f.Close();
            }),
            On(twinSets, f => f.Close(), ready: f => File.ReadAllText(file) == "RULE R2"));

        // The save from the rule editor must reach the alternative's own file.
        Assert.Equal("RULE R2", File.ReadAllText(file));
    }

    [Fact]
    public void TheSewerComparisonsTwinAttributesOpenTheTwinEditorOfTheSelectedType()
    {
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        Wire();

        Drive(() =>
            {
                var form = new CyneTra.AssetModule.SWMM.frmSWMMScenarioComparison();
                Assert.True(form.Init());
                form.ShowDialog();
            },
            On("frmSWMMScenarioComparison", f =>
            {
                var tree = Field<TreeView>(f, "tree");
                // A matched child node is added under Outfall so that a node of that type can be
                // selected.
                tree.Nodes["Outfall"].Nodes.Add("Outfall_Matched", "Matched (1)");
                tree.SelectedNode = tree.Nodes["Outfall"].Nodes[0];
                Field<ToolStripButton>(f, "btnTwinAttribute").PerformClick();
                f.Close();
            }));

        // The twin editor, behind its licence, is what the button reaches.
        Assert.Contains("It requires an AquaTwin Sewer license to launch Twin Editor.", project.Text);
    }

    [Fact]
    public void SwitchingScenarioRedrawsTheMapFromTheTwin()
    {
        var project = WaterProject.Opened();
        var service = AssetService.GetInstance();
        Assert.True(new CyneTra.AssetModule.ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Wet").Success);
        // A precondition: ActivateScenario redraws the map only with this flag set.
        Assert.True(service.AssetRegInfo.ScenarioAutoMapRedraw);
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).Wait();
        Wire();

        // ActivateScenario runs inside the scope returned by UiThread.Own, which is disposed right
        // after the call.
        using (UiThread.Own())
            new CyneTra.AssetModule.ScenarioService().ActivateScenario("Wet", service.GetScenarioInfo("Wet"), CyneTra.AssetModule.DocWinData.Instance);

        // The redraw from the twin ran: here it finds no native twin geodatabase behind the map.
        Assert.True(project.WaitFor("This tool can only work in a native digital twin GeoDatabase."), project.Text);
    }

    /// <summary>What a property grid hands a modal editor: the service that shows its dialog.</summary>
    sealed class EditorHost : IServiceProvider, IWindowsFormsEditorService
    {
        /// <summary>
        /// The provider returns itself only for IWindowsFormsEditorService and null for everything
        /// else.
        /// </summary>
        public object? GetService(Type type) => type == typeof(IWindowsFormsEditorService) ? this : null;
        /// <summary>
        /// The dialog is shown modally, so Drive's handlers can reach frmXSection while EditValue
        /// waits.
        /// </summary>
        public DialogResult ShowDialog(Form dialog) => dialog.ShowDialog();
        /// <summary>
        /// The cross-section editor opens a modal dialog, so drop-down requests do nothing here.
        /// </summary>
        public void DropDownControl(System.Windows.Forms.Control control) { }
        public void CloseDropDown() { }
    }
}
