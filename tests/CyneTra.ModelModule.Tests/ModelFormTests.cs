/*
 * Tests that open each model editing dialog from its ModelModule entry and play the user through
 * it with the Dialogs steps, then check the model, the saved registry or the posted messages. Each
 * test builds a fresh WaterProject, which replaces the AssetService and ModelService that the
 * dialogs read and write, so no test sees another's edits. Drive runs the steps strictly in order,
 * waiting for each form to appear, and fails if any step is never reached. Assertions run only
 * after Drive returns, once every form it saw has been closed.
 */
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The two-column value dialogs (curves, transects, conduit capacity, pound IDs), the sewer
/// pattern and the rule and simple control editors, each opened from its caller and driven to the
/// job it completes.
/// </summary>
public class ModelFormTests
{
    /// <summary>
    /// Opens a sewer project and returns the SWMMModelInfo that Opened read Base.inp into; tests
    /// assert on this same instance after the dialogs have run.
    /// </summary>
    static SWMMModelInfo Sewer()
    {
        WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        return ModelService.GetInstance().SWMMModelInfo;
    }

    /// <summary>
    /// The step for frmCreateAsset, which the tests expect to come first when an editor is called
    /// with an empty ID: it types the new ID and presses OK.
    /// </summary>
    static Func<Form[], bool> NewId(string id) => Click("frmCreateAsset", edit: f => SetText(f, "txtID", id));

    /// <summary>
    /// Clears gridValues and adds one row per array; cells are strings, as the user would type
    /// them, and the form parses them itself.
    /// </summary>
    static Action<Form> Rows(params object[][] rows) => form =>
    {
        var grid = Field<DataGridView>(form, "gridValues");
        grid.Rows.Clear();
        foreach (var row in rows) grid.Rows.Add(row);
    };

    [Fact]
    public void ANewWaterCurveTakesItsPoints()
    {
        var project = WaterProject.Opened();
        // A freshly read model may have no curve list; giving it an empty one lets the editor add
        // C1 to it.
        project.Model.Curves ??= new();

        Drive(() => ModelModule.EditCurve(""), NewId("C1"), Click("frmCurve", edit: Rows(new object[] { "0", "50" }, new object[] { "10", "40" })));

        // Values[1] is the second grid row, so (10, 40) shows that both rows were kept in order.
        Assert.Equal(new[] { 10f, 40f }, project.Model.Curves.Single(c => c.ID == "C1").Values[1]);
    }

    [Fact]
    public void ANewSewerCurveTakesItsPoints()
    {
        var model = Sewer();

        Drive(() => ModelModule.EditCurve(""), NewId("SC1"), Click("frmSWMMCurve", edit: Rows(new object[] { "1", "2.5" })));

        Assert.Equal(new[] { 1f, 2.5f }, model.Curves.Single(c => c.AssetId == "SC1").Values.Single());
    }

    [Fact]
    public void ANewTransectTakesItsStations()
    {
        var model = Sewer();

        Drive(() => ModelModule.EditTransect(""), NewId("TR1"), Click("frmTransect", edit: Rows(new object[] { "0", "10" }, new object[] { "5", "8" })));

        Assert.Equal(new[] { 5f, 8f }, model.Transects.Single(t => t.AssetId == "TR1").Values[1]);
    }

    [Fact]
    public void ConduitCapacityRecomputesTheRemainingCapacityAtTheSizesDesignDD()
    {
        var model = Sewer();
        var conduit = model.Conduits.Single();
        // A fresh result array: only the four inputs below are set, and every other entry starts
        // at zero.
        conduit.Summary = new double[13];
        conduit.Summary[SWMMModelInfo.SWMM_Summary_Link_Max_Flow_Index] = 1;
        conduit.Summary[SWMMModelInfo.SWMM_Summary_Link_Max_CapacityFull_Index] = 3;
        conduit.Summary[SWMMModelInfo.SWMM_Summary_Link_Max_DD_Index] = 0.6;
        conduit.Summary[SWMMModelInfo.SWMM_Summary_Link_Slope_Index] = 0.01;

        // The grid row sets design depth ratio 0.5 for size 1, the diameter C1 has in XSECTIONS,
        // while MaxDD is raised to 0.8.
        Drive(ModelModule.LaunchConduitCapacity, Click("frmConduitCapacity", edit: f =>
        {
            Rows(new object[] { "1", "0.5" })(f);
            var settings = Field<object>(f, "m_pSettings");
            // The settings object's type isn't visible to the test, so MaxDD is set by reflection;
            // the first assertion shows the value reaches AssetRegInfo.
            settings.GetType().GetProperty("MaxDD")!.SetValue(settings, 0.8);
        }));

        Assert.Equal(0.8, AssetService.GetInstance().AssetRegInfo.MaxDD);
        // The flag is 1 because the 0.6 maximum depth ratio exceeds 0.5, the design value for this
        // size, and not the 0.8 MaxDD; remaining capacity is 3 − 1 = 2, full capacity less maximum
        // flow.
        Assert.Equal(1, conduit.Summary[SWMMModelInfo.SWMM_Summary_Link_Exceed_DD_Index]);
        Assert.Equal(2, conduit.Summary[SWMMModelInfo.SWMM_Summary_Link_Remain_Capacity_Index]);
        Assert.InRange(conduit.DCap, 1.7, 1.9);
    }

    [Fact]
    public void ChangeIdRenamesThePoundInTheSavedResult()
    {
        WaterProject.Opened();
        // Two pounds and one pipe that points at pound 1, so the rename can be checked in both the
        // pound list and the pipe map.
        AssetService.GetInstance().SaveValveCriticalityInfoToDB(new ValveCriticalityInfo
        {
            PoundInfos = new() { new PoundInfo { PoundID = "1" }, new PoundInfo { PoundID = "2" } },
            PipePoundInfos = new() { ["P1"] = new PipePoundInfo { AssetID = "P1", PoundID = "1" } },
        });

        // The report is closed only after frmChangeID has gone, through BeginInvoke so the step
        // returns first; Yes answers the message box that closing shows, after which the result is
        // read back from the database.
        Drive(ModelModule.RunValveCriticalityReport,
            Click("frmValveCriticalityReport", "mnuChangeID"),
            Click("frmChangeID", edit: f => Field<DataGridView>(f, "gridValues").Rows[0].Cells[1].Value = "North"),
            On("frmValveCriticalityReport", f => f.BeginInvoke(new Action(f.Close)), _ => !System.Windows.Forms.Application.OpenForms.OfType<frmChangeID>().Any()),
            Answer("Yes"));

        var saved = AssetService.GetInstance().GetValveCriticalityInfo();
        Assert.Equal(new[] { "North", "2" }, saved.PoundInfos.Select(p => p.PoundID));
        Assert.Equal("North", saved.PipePoundInfos["P1"].PoundID);
    }

    [Fact]
    public void ARuleStatementBuiltInTheEditorIsSavedIntoTheModel()
    {
        var model = Sewer();

        // Save is pressed only once the built statement shows in txtControls, since the edit
        // dialog returns asynchronously to the list.
        Drive(ModelModule.EditRuleControl,
            Click("frmSWMMRuleControl", "btnAdd"),
            Click("frmSWMMRuleControlEdit", edit: f => SetText(f, "txtID", "R1")),
            Click("frmSWMMRuleControl", "btnSave", ready: f => Field<RichTextBox>(f, "txtControls").Text.Length > 0));

        Assert.Equal("RULE R1", model.RuleBasedControls);
    }

    [Fact]
    public void AnEditedConditionReplacesItsLine()
    {
        var model = Sewer();
        model.RuleBasedControls = "RULE R1\nIF NODE MH1 DEPTH > 2";

        Drive(ModelModule.EditRuleControl,
            Click("frmSWMMRuleControl", "btnEdit", f => { var text = Field<RichTextBox>(f, "txtControls"); text.SelectionStart = text.GetFirstCharIndexFromLine(1); }),
            Click("frmSWMMRuleControlEdit", edit: f => SetText(f, "txtValue", "3")),
            Click("frmSWMMRuleControl", "btnSave", ready: f => Field<RichTextBox>(f, "txtControls").Text.EndsWith("3")));

        // Only the last line is compared, trimmed, since the rule header stays on the line above
        // it.
        Assert.Equal("IF NODE MH1 DEPTH > 3", model.RuleBasedControls.Split('\n').Last().Trim());
    }

    [Fact]
    public void ValidatingTheSewerRulesChecksTheLastRuleToo()
    {
        var project = WaterProject.Opened(AssetCategory.Sewer, WaterProject.SewerNetwork);
        // A single rule with a condition but no THEN line; validation must still reach it as the
        // last rule and post the message.
        ModelService.GetInstance().SWMMModelInfo.RuleBasedControls = "RULE R1\nIF NODE MH1 DEPTH > 2";

        Drive(ModelModule.EditRuleControl, Click("frmSWMMRuleControl", "btnValidate"));

        Assert.Contains(project.Messages, m => m.Description == "Rule 'R1' doesn't have a THEN action statement.");
    }

    [Fact]
    public void ANewSewerPatternKeepsTheMultiplierEditedWhenClosedWithSave()
    {
        var model = Sewer();

        // The pattern's first multiplier is edited in the grid, then the form is closed through
        // BeginInvoke so the Yes answer can follow on the save prompt.
        Drive(() => ModelModule.EditPattern(""), NewId("DWF"), On("frmSWMMPattern", f =>
            {
                Field<DevExpress.XtraGrid.Views.Grid.GridView>(f, "gridView").SetRowCellValue(0, "Multiplier", 0.5f);
                f.BeginInvoke(new Action(f.Close));
            }), Answer("Yes"));

        float[] values = model.Patterns.Single(p => p.AssetId == "DWF").Values;
        // A new pattern has 12 multipliers; only the first was edited, so the last keeps its
        // starting value of 1.
        Assert.Equal((12, 0.5f, 1f), (values.Length, values[0], values[11]));
    }

    [Fact]
    public void AWaterRuleStatementBuiltInTheEditorIsSavedIntoTheModel()
    {
        var project = WaterProject.Opened();

        Drive(ModelModule.EditRuleControl,
            Click("frmRuleControl", "btnAdd"),
            Click("frmRuleControlEdit", edit: f => SetText(f, "txtRuleID", "R1")),
            Click("frmRuleControl", "btnSave", ready: f => Field<RichTextBox>(f, "txtControls").Text.Length > 0));

        Assert.Equal("RULE R1", project.Model.RuleBasedControls);
    }

    [Fact]
    public void AWaterVariableOnTheSystemPassesValidation()
    {
        var project = WaterProject.Opened();
        project.Model.RuleBasedControls = "VARIABLE V1 = SYSTEM DEMAND";

        // OK dismisses the box that validation shows; an empty message list means the variable
        // line raised no error.
        Drive(ModelModule.EditRuleControl, Click("frmRuleControl", "btnValidate"), Answer("OK"));

        Assert.Empty(project.Messages);
    }

    [Fact]
    public void EditingAWaterRuleVariableLineKeepsItAVariable()
    {
        var project = WaterProject.Opened();
        project.Model.RuleBasedControls = "VARIABLE V1 = SYSTEM DEMAND";

        // The line is edited without changes; Save waits until its button is enabled.
        Drive(ModelModule.EditRuleControl, Click("frmRuleControl", "btnEdit"), Click("frmRuleControlEdit"),
            Click("frmRuleControl", "btnSave", ready: f => Field<ToolStripButton>(f, "btnSave").Enabled));

        Assert.StartsWith("VARIABLE", project.Model.RuleBasedControls);
    }

    [Fact]
    public void ASimpleControlBuiltFromTheDataExplorersListIsAppliedToTheModel()
    {
        var project = WaterProject.Opened();

        // Builds a time control for P2 at 1:00; the assertion expects the control's setting to be
        // 0.
        Drive(() => ModelModule.RunModelCmd(new CyneTra.Core.Water.ModelCmdInfo { ModelCmdType = CyneTra.Core.Water.ModelCmdType.mct_Water_ListControlSimple }),
            Click("frmSimpleControl", "btnAdd"),
            Click("frmSimpleControlEdit", edit: f =>
            {
                SetText(f, "txtLinkID", "P2");
                Field<RadioButton>(f, "optTypeTime").Checked = true;
                SetText(f, "txtTime", "1:00");
            }),
            Click("frmSimpleControl", "btnSave", ready: f => Field<TextBoxBase>(f, "txtControls").Text.Contains("P2")), Answer("Yes"));

        var control = project.Model.Controls.Single();
        Assert.Equal(("P2", CyneTra.Core.Water.ControlType.Time, 0f), (control.AssetId, control.ControlType, control.Setting));
    }

    [Fact]
    public void CancellingTheInflowDialogLeavesTheInflowAsItWas()
    {
        var inflow = new CyneTra.Editor.SWMM.Inflow { Inflows = new List<CyneTra.Editor.SWMM.InflowItem> { new() { Base = 1 } } };

        Drive(() =>
            {
                // frmInflow is created by name and given the inflow through Init, both by
                // reflection.
                var form = (Form)Activator.CreateInstance(typeof(ModelModule).Assembly.GetType("CyneTra.ModelModule.SWMM.frmInflow")!)!;
                form.GetType().GetMethod("Init")!.Invoke(form, new object[] { inflow });
                form.ShowDialog();
            },
            Click("frmInflow", "btnCancel", f => Field<DevExpress.XtraGrid.Views.Grid.GridView>(f, "gridViewDirect").SetRowCellValue(0, "Base", 5.0)));

        // Base changed to 5 in the grid and then cancelled must leave the object passed to Init at
        // 1.
        Assert.Equal(1, inflow.Inflows.Single().Base);
    }
}
