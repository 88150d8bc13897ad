/*
 * Tests the pump operation graphs of water and sewer pumps. Each graph test builds a small model
 * with two junctions, one pump and its curves, writes a three-step run output for it, saves a
 * graph record and opens the graph through the data tree's saved graphs. The assertions read the
 * chart series of the opened form by name and check the plotted points against values traced from
 * the model and the run. Every graph test resets the shared model and time controls in finally, so
 * that a failed assertion leaves nothing behind for the next test. The last test calls the
 * property pane's handler directly to check that it is refused without a sewer license.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using DevExpress.XtraCharts;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Pump operation graphs of water and sewer pumps, opened from the data tree's saved graphs or the property pane.</summary>
[Collection("AssetModule")]
public sealed class PumpFormTests
{
    /// <summary>
    /// Finds the single chart on the form and returns its series by name. Single fails the test if
    /// the name is missing or appears twice.
    /// </summary>
    private static Series Plot(Form form, string name) =>
        form.Controls.Find("chart", true).OfType<ChartControl>().Single().Series.Cast<Series>().Single(s => s.Name == name);

    [Fact]
    public void ASavedPumpGraphPlotsTheRunsOperatingPointOnThePumpAndEfficiencyCurves()
    {
        using var project = new RiskProject();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new WaterModelInfo { WKid = 3857 };
        // A report step of 3600 over a duration of 7200 gives three report steps, which matches
        // the three flows written below.
        model.OptionTime.SetReportTimeStep(3600);
        model.OptionTime.SetTotalDuration(7200);
        model.Junctions.Add(new Junction { AssetId = "J1", NetworkIndex = 1 });
        model.Junctions.Add(new Junction { AssetId = "J2", NetworkIndex = 2, X = 100 });
        model.Pumps.Add(new Pump { AssetId = "PU1", NetworkIndex = 1, FromNodeId = "J1", ToNodeId = "J2", PumpCurveId = "H1", EfficCurveId = "E1" });
        // The head curve falls from 60 to 0 as flow rises from 0 to 6. The efficiency curve peaks
        // at 80 at a flow of 3.
        model.Curves.Add(new Curve { ID = "H1", Values = new[] { new[] { 0f, 60f }, new[] { 2f, 50f }, new[] { 4f, 30f }, new[] { 6f, 0f } } });
        model.Curves.Add(new Curve { ID = "E1", Type = WaterCurveType.EFFICIENCY, Values = new[] { new[] { 1f, 50f }, new[] { 3f, 80f }, new[] { 5f, 60f } } });
        ModelService.GetInstance().ModelInfo = model;
        // The run: the pump's flow in each hour, 1.5, 2.5 and 4 (link 1 of the engine's output).
        GraphMapCompareTests.WriteRunOutput(project.Service.GetModelOutputPath("Base", ""), 1.5f, 2.5f, 4f);
        // The time controls are refreshed after the output is written, so that they can find the
        // run's steps before step 1 is made active.
        DocWinData.Instance.UpdateTimeControls();
        DocWinData.Instance.SetActiveTimeStep(1);
        Assert.True(project.Service.SaveGraphInfoToDB(new List<GraphInfo> { new GraphInfo { Name = "Booster", GraphType = GraphType.EnergyEff, AssetType = (int)WaterAssetType.PUMP, AssetId = "PU1" } }));
        frmPumpGraphEfficiency form = null;

        try
        {
            // The opened graph is found in the current graph workspace, not among the open forms.
            AssetFormTests.Drive(() => CalibrationUdfFormTests.OpenSavedGraph("Booster"), forms => (form = GraphWorkspaceService.CurrentWorkspace?.Graphs.OfType<frmPumpGraphEfficiency>().LastOrDefault()) != null);
            // Active step 1 holds the second flow, 2.5, so the current time point is plotted at X
            // 2.5.
            Assert.Equal(new[] { (2.5, 0.0) }, ((List<TSPoint>)Plot(form, "Current Time").DataSource).Select(p => (p.X, p.Y)));
            Assert.Equal(new[] { (1.0, 50.0), (3, 80), (5, 60) }, ((List<CurvePoint>)Plot(form, "Pump Efficiency Curve").DataSource).Select(p => ((double)p.X, (double)p.Y)));
            // The best efficiency point: the flow of the highest efficiency, at the pump curve's head there.
            Assert.Equal(new[] { (3.0, 40.0) }, ((List<TSPoint>)Plot(form, "Best Efficiency Point").DataSource).Select(p => (p.X, p.Y)));
        }
        finally
        {
            // Closing the workspace and clearing the model keeps later tests from seeing this
            // graph or this network.
            GraphWorkspaceService.CurrentWorkspace?.Close();
            ModelService.GetInstance().ModelInfo = null;
            DocWinData.Instance.UpdateTimeControls();
        }
    }

    [Fact]
    public void ASavedSewerPumpGraphMarksTheRunsLowestHighestAndCurrentFlows()
    {
        using var project = new RiskProject();
        // The category is set to sewer so that the saved graph opens the sewer pump form rather
        // than the water pump form.
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new Core.SWMM.SWMMModelInfo { WKid = 3857 };
        model.Junctions.Add(new Core.SWMM.Junction { AssetId = "J1", NetworkIndex = 0 });
        model.Junctions.Add(new Core.SWMM.Junction { AssetId = "J2", NetworkIndex = 1, X = 100 });
        model.Pumps.Add(new Core.SWMM.Pump { AssetId = "C1", NetworkIndex = 0, FromNodeId = "J1", ToNodeId = "J2", Curve = "PC1" });
        model.Curves.Add(new Editor.SWMM.Curve { AssetId = "PC1", PumpType = Editor.SWMM.PumpCurveType.TYPE3, Values = new[] { new[] { 0f, 1f }, new[] { 2f, 4f } } });
        ModelService.GetInstance().SWMMModelInfo = model;
        // The run: the pump (link C1) lifting 0.5, 1.5 and 3 in the three hours, its wet well (J1) empty.
        GraphMapCompareTests.WriteSewerOutput(project.Service.GetModelOutputPath("Base", ""), 0.5f, 1.5f, 3f);
        DocWinData.Instance.UpdateTimeControls();
        DocWinData.Instance.SetActiveTimeStep(1);
        Assert.True(project.Service.SaveGraphInfoToDB(new List<GraphInfo> { new GraphInfo { Name = "Lift", GraphType = GraphType.EnergyEff, AssetType = (int)SewerAssetType.SWMM_PUMP, AssetId = "C1" } }));
        SWMM.frmSWMMPumpOperations form = null;

        try
        {
            AssetFormTests.Drive(() => CalibrationUdfFormTests.OpenSavedGraph("Lift"), forms => (form = GraphWorkspaceService.CurrentWorkspace?.Graphs.OfType<SWMM.frmSWMMPumpOperations>().LastOrDefault()) != null);
            // Of the flows 0.5, 1.5 and 3 the lowest is 0.5. X is 0 for every point, because the
            // written output leaves J1 empty.
            Assert.Equal(new[] { (0.0, 0.5) }, ((List<TSPoint>)Plot(form, "Min Flow").DataSource).Select(p => (p.X, p.Y)));
            Assert.Equal(new[] { (0.0, 3.0) }, ((List<TSPoint>)Plot(form, "Max Flow").DataSource).Select(p => (p.X, p.Y)));
            // Active step 1 holds the second flow, 1.5.
            Assert.Equal(new[] { (0.0, 1.5) }, ((List<TSPoint>)Plot(form, "Current Time").DataSource).Select(p => (p.X, p.Y)));
        }
        finally
        {
            GraphWorkspaceService.CurrentWorkspace?.Close();
            ModelService.GetInstance().SWMMModelInfo = null;
            DocWinData.Instance.UpdateTimeControls();
        }
    }

    [Fact]
    public void AVariableSpeedSewerPumpGraphScalesTheCurvesHeadByTheSquareOfTheSpeed()
    {
        using var project = new RiskProject();
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new Core.SWMM.SWMMModelInfo { WKid = 3857 };
        model.Junctions.Add(new Core.SWMM.Junction { AssetId = "J1", NetworkIndex = 0 });
        model.Junctions.Add(new Core.SWMM.Junction { AssetId = "J2", NetworkIndex = 1, X = 100 });
        model.Pumps.Add(new Core.SWMM.Pump { AssetId = "C1", NetworkIndex = 0, FromNodeId = "J1", ToNodeId = "J2", Curve = "PC1" });
        // This test uses TYPE4 where the previous one used TYPE3, and that difference is what
        // brings in the speed-scaled curves.
        model.Curves.Add(new Editor.SWMM.Curve { AssetId = "PC1", PumpType = Editor.SWMM.PumpCurveType.TYPE4, Values = new[] { new[] { 0f, 1f }, new[] { 2f, 4f } } });
        ModelService.GetInstance().SWMMModelInfo = model;
        GraphMapCompareTests.WriteSewerOutput(project.Service.GetModelOutputPath("Base", ""), 0.5f, 1.5f, 3f);
        // No step is made active here, because only the minimum speed curve is checked.
        DocWinData.Instance.UpdateTimeControls();
        Assert.True(project.Service.SaveGraphInfoToDB(new List<GraphInfo> { new GraphInfo { Name = "Inline", GraphType = GraphType.EnergyEff, AssetType = (int)SewerAssetType.SWMM_PUMP, AssetId = "C1" } }));
        SWMM.frmSWMMPumpOperations form = null;

        try
        {
            AssetFormTests.Drive(() => CalibrationUdfFormTests.OpenSavedGraph("Inline"), forms => (form = GraphWorkspaceService.CurrentWorkspace?.Graphs.OfType<SWMM.frmSWMMPumpOperations>().LastOrDefault()) != null);
            // At the default minimum speed 0.8 the head (X) takes 0.8² and the flow (Y) 0.8.
            Assert.Equal(new[] { (0.0, 0.8), (1.28, 3.2) }, ((List<CurvePoint>)Plot(form, "Min Speed").DataSource).Select(p => (Math.Round((double)p.X, 2), Math.Round((double)p.Y, 2))));
        }
        finally
        {
            GraphWorkspaceService.CurrentWorkspace?.Close();
            ModelService.GetInstance().SWMMModelInfo = null;
            DocWinData.Instance.UpdateTimeControls();
        }
    }

    [Fact]
    public void PumpOperationsOfASewerPumpInThePropertyPaneIsRefusedWithoutASewerLicence()
    {
        using var project = new RiskProject();
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        var messages = new List<string>();
        ((Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null)).GetEvent<Core.Events.OnMsgEvent>().Subscribe(m => messages.Add(m.Description));
        DocWinProperty.Instance = null;
        DocWinProperty pane = DocWinProperty.Instance;
        // Shows the model tab with a sewer pump as its selected object, which is the state the
        // pump menu item is clicked from.
        ImportEditFormTests.Field<DevExpress.XtraTab.XtraTabPage>(pane, "tabPageModel").PageVisible = true;
        ImportEditFormTests.Field<PropertyGrid>(pane, "propertyGridModel").SelectedObject = new Core.SWMM.Pump { AssetId = "C1", Curve = "PC1" };

        // Calls the private click handler by reflection with a null sender, as the menu item
        // would.
        typeof(DocWinProperty).GetMethod("mnuPumpEfficiency_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(pane, new object[] { null, EventArgs.Empty });

        Assert.Contains("An AquaTwin Sewer license is required to launch Pump Operations.", messages);
        // The refusal must happen before any pump operations form opens.
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is SWMM.frmSWMMPumpOperations);
    }
}
