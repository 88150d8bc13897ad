/*
 * Drives the pipe inspection form through its split and asset update menus as a user would, and
 * calls its draft rehab costing directly. Each UI test gives AssetFormTests.Drive a starting
 * action and then a chain of steps over the open forms. A step returns false while the control or
 * dialog it needs is not there yet, and true once it has acted. Clicks that open another dialog
 * are posted with BeginInvoke, so the step finishes before that dialog runs. Dispose closes any
 * module form left open, so a failed test leaves no dialogs for the next test in the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Survey;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The CCTV inspection's split dialog and the asset update's value resolution, as their menus open them.</summary>
[Collection("AssetModule")]
public sealed class InspectionSplitTests : IDisposable
{
    public void Dispose()
    {
        // ToArray takes a snapshot first, because disposing a form removes it from OpenForms and
        // would break the enumeration. Only forms from the module's assembly are touched.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// Goes through ImportEditFormTests, so every test reaches designer controls by name in the
    /// same way.
    /// </summary>
    private static T Field<T>(object owner, string name) => ImportEditFormTests.Field<T>(owner, name);

    [Fact]
    public void SplittingAnInspectionAtAManholeMovesTheLaterConditionsToANewInspection()
    {
        using var project = InspectionGraphFormTests.SewerSurvey();
        var inspection = new Inspection { InspectionID = 7, Upstream_MH = "MH-1", Downstream_MH = "MH-2", Direction = "Downstream", Length_Surveyed = 41 };
        // Condition IDs run 1 to 5 in list order. The MH at 25 is the intermediate manhole, and
        // the AMH rows sit at 0 and at the surveyed length 41.
        inspection.Conditions = new[] { ("AMH", 0d), ("B", 12.5), ("MH", 25d), ("CL", 30d), ("AMH", 41d) }
            .Select((c, i) => new Condition { ConditionID = i + 1, InspectionID = 7, PACP_Code = c.Item1, Distance = c.Item2 }).ToList();
        var info = new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection> { inspection } };
        using var form = new frmPipeInspection();
        var master = Field<GridView>(form, "gridMaster");

        AssetFormTests.Drive(() => { Assert.True(form.Init(info)); form.Show(); }, forms =>
        {
            // An empty master view means the inspection hasn't reached the grid yet, so the step
            // waits.
            if (master.RowCount == 0) return false;
            // The user opens the inspection's conditions and focuses the intermediate manhole.
            master.FocusedRowHandle = 0;
            master.SetMasterRowExpanded(0, true);
            ((GridView)master.GetDetailView(0, 0)).FocusedRowHandle = 2;
            // Posted rather than clicked directly, so this step returns before the split dialog
            // shows.
            form.BeginInvoke(new Action(Field<ToolStripItem>(form, "mnuSplitInspection").PerformClick));
            return true;
        }, forms =>
        {
            var dialog = forms.OfType<frmPipeSplitInspection>().SingleOrDefault();
            if (dialog == null) return false;
            dialog.BeginInvoke(new Action(Field<Button>(dialog, "btnSplit").PerformClick));
            return true;
        }, HydraulicTests.Answer("OK"), forms => !forms.OfType<frmPipeSplitInspection>().Any());

        // The split-off inspection is expected under ID 7001, while the original keeps 7.
        var split = info.Inspections.Single(i => i.InspectionID == 7001);
        Assert.Equal((25d, "MH-1", ""), (inspection.Length_Surveyed, inspection.Upstream_MH, inspection.Downstream_MH));
        Assert.Equal(new[] { "AMH", "B", "MH" }, inspection.Conditions.Select(c => c.PACP_Code));
        Assert.Equal((16d, "", "MH-2"), (split.Length_Surveyed, split.Upstream_MH, split.Downstream_MH));
        // Distances are rebased on the split point: 25 becomes 0, 30 becomes 5 and 41 becomes 16,
        // which is also the new length 41 − 25. The MH row appears in both inspections.
        Assert.Equal(new[] { ("MH", 0d), ("CL", 5d), ("AMH", 16d) }, split.Conditions.Select(c => (c.PACP_Code, c.Distance)));
    }

    [Fact]
    public void ARepairSpanThatGrowsOverAnotherOfItsMethodIsCountedOnce()
    {
        var lining = new CyneTra.Core.Rehab.RehabCost { Name = "Lining", RehabBuffer = 1, CombineDistance = 2 };
        var codes = new List<DefectCode> { new DefectCode { Code = "B", RehabMethod = "Lining" }, new DefectCode { Code = "CL", RehabMethod = "Lining" } };
        var inspection = new Inspection { InspectionID = 7 };
        // The S01 and F01 marks make the two CL rows one continuous defect running from 5 to 32.
        inspection.Conditions = new[] { ("CL", 5d, "S01"), ("B", 10d, ""), ("B", 30d, ""), ("CL", 32d, "F01") }
            .Select(c => new Condition { PACP_Code = c.Item1, Distance = c.Item2, Continuous = c.Item3 }).ToList();
        using var form = new frmPipeInspection();

        // The crack from 5 to 32 joins the break at 10, and that span then reaches the break at 30.
        Assert.True(form.CalculateDraftRehabCost(true, inspection, codes, new List<CyneTra.Core.Rehab.RehabCost> { lining }, CyneTra.Core.Rehab.RehabCostOption.Each,
            new List<Condition>(), new List<CyneTra.Core.Rehab.CombinedRehab>()));

        // A single repair of length 29 matches the span 5 to 32 widened by the buffer of 1 at each
        // end.
        Assert.Equal((1, 29d), (inspection.RehabCount, inspection.RehabLength));
    }

    [Fact]
    public void AContinuousTapDefectWhoseRepairCombinesIsPricedOnce()
    {
        var point = new CyneTra.Core.Rehab.RehabCost { Name = "Point Repair", CostEach = 500, RehabBuffer = 1, CombineDistance = 5 };
        var inspection = new Inspection { InspectionID = 8 };
        // Both rows are the same TFA defect, started at 10 and finished at 20.
        inspection.Conditions = new[] { (10d, "S01"), (20d, "F01") }.Select(c => new Condition { PACP_Code = "TFA", Distance = c.Item1, Continuous = c.Item2 }).ToList();
        using var form = new frmPipeInspection();

        Assert.True(form.CalculateDraftRehabCost(true, inspection, new List<DefectCode> { new DefectCode { Code = "TFA", RehabMethod = "Point Repair" } },
            new List<CyneTra.Core.Rehab.RehabCost> { point }, CyneTra.Core.Rehab.RehabCostOption.Each, new List<Condition>(), new List<CyneTra.Core.Rehab.CombinedRehab>()));

        // 500 is CostEach charged once; pricing the start and finish rows separately would give
        // 1000.
        Assert.Equal(500, inspection.TotalCost);
    }

    /// <summary>The context menu on screen: Mono keeps every tool strip it made in ToolStripManager's list.</summary>
    private static ContextMenuStrip OpenMenu() => ((List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null))
        .Select(w => w.Target).OfType<ContextMenuStrip>().SingleOrDefault(m => m.Visible);

    [Fact]
    public void AValueResolvedForAnInvalidInspectionValueIsWrittenToEveryMatchingPipe()
    {
        using var project = new RiskProject();
        project.Service.AssetRegInfo.GetPipeLayerMappingInfo().MaterialField = "Material";
        // Longer than the pipe layer's 20-character material field.
        const string material = "Vitrified clay, salt glazed";
        // Both inspections carry the same over-long material, so the matching option has two
        // entries to cover.
        var info = new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection> { new Inspection { InspectionID = 1, PipeID = "P1", Material = material }, new Inspection { InspectionID = 2, PipeID = "P2", Material = material } } };
        using var form = new frmPipeInspection();
        Assert.True(form.Init(info));

        AssetFormTests.Drive(Field<ToolStripItem>(form, "mnuUpdateAssetDatasource").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmInspectionAssetUpdate>().SingleOrDefault();
            if (dialog == null) return false;
            // Overwrite is chosen before the preview, so the existing pipe values get replaced.
            Field<RadioButton>(dialog, "overwriteExisting").Checked = true;
            Field<Button>(dialog, "previewButton").PerformClick();
            return true;
        }, forms =>
        {
            // The user right-clicks the first invalid entry of the preview.
            var rows = Field<DevExpress.XtraGrid.GridControl>(forms.OfType<frmInspectionAssetUpdate>().Single(), "preview").Controls.OfType<DataGridView>().Single();
            if (rows.RowCount < 2) return false;
            var cell = rows.GetCellDisplayRectangle(0, 0, false);
            // OnMouseDown is protected, so it is called through reflection. This sends the
            // right-button press a real click would, 5 pixels into the first cell at half its
            // height.
            typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
                .Invoke(rows, new object[] { new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + cell.Height / 2, 0) });
            return true;
        }, forms =>
        {
            var menu = OpenMenu();
            if (menu == null) return false;
            // The first menu item opens the value resolution dialog that the next step waits for.
            menu.BeginInvoke(new Action(menu.Items[0].PerformClick));
            return true;
        }, forms =>
        {
            var resolution = forms.OfType<frmInspectionValueResolution>().SingleOrDefault();
            if (resolution == null) return false;
            Field<TextBox>(resolution, "value").Text = "VCP";
            // Checked so the value goes to every entry with the same invalid material, not just
            // the one clicked.
            Field<CheckBox>(resolution, "matching").Checked = true;
            resolution.AcceptButton.PerformClick();
            return true;
        }, forms =>
        {
            var dialog = forms.OfType<frmInspectionAssetUpdate>().Single();
            // Applies only once the resolution dialog is gone and the wait cursor is off.
            if (forms.OfType<frmInspectionValueResolution>().Any() || dialog.UseWaitCursor) return false;
            Field<Button>(dialog, "apply").PerformClick();
            return true;
        }, forms =>
        {
            var dialog = forms.OfType<frmInspectionAssetUpdate>().Single();
            if (!Field<Label>(dialog, "summary").Text.StartsWith("Assets updated: 2.")) return false;
            dialog.Close();
            return true;
        });

        // P1 and P2 take the resolved value, while P3, which no inspection names, keeps PVC.
        Assert.Equal(("VCP", "VCP", "PVC"), (InspectionGraphFormTests.Material("P1"), InspectionGraphFormTests.Material("P2"), InspectionGraphFormTests.Material("P3")));
    }
}
