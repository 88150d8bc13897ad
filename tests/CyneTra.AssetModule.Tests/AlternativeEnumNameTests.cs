/*
 * Covers a demand twin set assigned to a scenario under the type name the designers send, for both
 * sewer and water data, and saved queries whose comparisons and negations must select the right
 * records. The first class gives each test its own temporary project folder and clears the asset
 * registration and the folder afterwards. SaveDemandSet prepares, saves and assigns the set, then
 * returns the scenario as read back. The query tests drive frmCreateQuery directly and check the
 * saved QueryInfo by calling its evaluator on three break ids.
 */
using System;
using System.IO;
using System.Linq;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using Xunit;
using SewerJunction = CyneTra.Core.SWMM.Junction;
using WaterJunction = CyneTra.Core.Water.Junction;

namespace CyneTra.AssetModule.Tests;

/// <summary>A scenario's demand twin set, assigned under the name the scenario designers send, saved and read back with the scenario.</summary>
[Collection("AssetModule")]
public sealed class AlternativeEnumNameTests : IDisposable
{
    /// <summary>
    /// A fresh folder for each test instance, so runs never share saved data.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "cynetra-altnames-" + Guid.NewGuid().ToString("N"));

    public AlternativeEnumNameTests()
    {
        TestBootstrapper.Start();
        Directory.CreateDirectory(folder);
        ProjectService.GetInstance().SetProjectKey(Path.Combine(folder, "Site.aprx"));
        ProjectService.GetInstance().SetProjectPath(folder + "\\Site");
    }

    public void Dispose()
    {
        AssetService.GetInstance().AssetRegInfo = null;
        // An IOException while deleting is ignored, so a file still held open does not turn a
        // passing test into a failure.
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }

    private static ScenarioInfo SaveDemandSet(AssetCategory category, Func<ScenarioInfo, bool> save, string designerType)
    {
        var service = AssetService.GetInstance();
        // Keeps the data path the test set just before while switching the category, so sewer and
        // water sets land in separate folders.
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = service.AssetRegInfo?.AssetDataPath, AssetCategory = category };
        var scenarios = service.GetScenarioInfos();
        // Single requires exactly one scenario named Base among those the service lists.
        var scenario = scenarios.Single(s => s.Name == "Base");
        scenario.ApplyDemand = true;
        scenario.DemandSetID = "Dry";
        Assert.True(save(scenario));
        // The type name is the enum value's ToString, e.g. Demand_By_Nodes for sewer, and the
        // water flag comes from the category.
        var assigned = new ScenarioService().AssignTwinSet(scenarios, category == AssetCategory.Water, "Base", designerType, "Dry", true);
        Assert.True(assigned.Success, assigned.Message);
        // The scenario is read back from the service instead of being returned as edited, so the
        // caller sees what was persisted.
        return service.GetScenarioInfo("Base");
    }

    [Fact]
    public void TheDesignersDemandTwinSetIsAssignedAndReadBackWithTheScenario()
    {
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = Path.Combine(folder, "Sewer") };
        var sewer = new Core.SWMM.SWMMModelInfo { Junctions = new() { new SewerJunction { AssetId = "J1", Inflows = new Inflow { DWFs = new() { new DWF { Base = 2.5 } } } } } };
        var scenario = SaveDemandSet(AssetCategory.Sewer, s => service.SaveAlternativeModelData(s, sewer), SewerAlternativeType.Demand_By_Nodes.ToString());
        // Only the asset id is set, so the 2.5 can come only from the saved set matched to J1.
        var read = new Core.SWMM.SWMMModelInfo { Junctions = new() { new SewerJunction { AssetId = "J1" } } };
        Assert.True(service.ReadAlternativeModelData(read, scenario));
        Assert.Equal(2.5, read.Junctions.Single().Inflows.DWFs.Single().Base);

        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = Path.Combine(folder, "Water") };
        var water = new Core.Water.WaterModelInfo { Junctions = new() { new WaterJunction { AssetId = "J1", Demand1 = 7 } } };
        scenario = SaveDemandSet(AssetCategory.Water, s => service.SaveAlternativeModelData(s, water), WaterAlternativeType.DemandPattern.ToString());
        var readWater = new Core.Water.WaterModelInfo { Junctions = new() { new WaterJunction { AssetId = "J1" } } };
        Assert.True(service.ReadAlternativeModelData(readWater, scenario));
        Assert.Equal(7f, readWater.Junctions.Single().Demand1);
    }
}

/// <summary>A saved query typed with each comparison is run by the query's own evaluator.</summary>
[Collection("AssetModule")]
public sealed class QueryOperationNameTests
{
    [Fact]
    public async System.Threading.Tasks.Task ATypedComparisonSelectsTheRecordsItNames()
    {
        using var project = new NetworkToolsProject();
        // With AutoInstall off, creating the form does not install a WinForms synchronization
        // context on this thread, so the awaits below do not wait on a message loop nobody pumps;
        // the old value is restored in finally.
        bool bAutoInstall = System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall;
        System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            // Ids compare as strings, B1 < B2 < B3, so >= 'B2' keeps B2 and B3, and > 'B2' keeps
            // B3 alone.
            foreach (var (sql, selected) in new[] { ("BreakID >= 'B2'", "B2,B3"), ("BreakID <= 'B2'", "B1,B2"), ("BreakID > 'B2'", "B3") })
            {
                var query = new QueryInfo(0) { Name = "Q", DataSourceType = Core.Rehab.DataSourceType.ExternalLayer, LayerName = "Breaks", IDField = "BreakID" };
                using var form = new frmCreateQuery();
                Assert.True(await form.Init(query, true));
                await form.SetSavedQuerySemanticValueAsync("expression", sql);
                var result = await form.InvokeSavedQuerySemanticCommandAsync("save");
                Assert.True(result.Succeeded, result.Message);
                // The anonymous object's property is named like IDField, the record shape the
                // evaluator is given.
                Assert.Equal(selected, string.Join(",", new[] { "B1", "B2", "B3" }.Where(id => query.QueryRecoard(new { BreakID = id }))));
            }
        }
        finally { System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall; }
    }

    [Fact]
    public async System.Threading.Tasks.Task ANegatedConditionBuiltInTheEditorSelectsTheOtherRecords()
    {
        using var project = new NetworkToolsProject();
        bool bAutoInstall = System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall;
        System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            // Is not null, not any of, not in the list (Between) and does not contain, as the filter control builds them.
            foreach (var (criteria, selected) in new[] { ("[BreakID] Is Not Null", "B1,B2,B3"), ("Not [BreakID] In ('B1','B2')", "B3"), ("Not Contains([BreakID], 'B1, B2')", "B3"), ("Not Contains([BreakID], 'B2')", "B1,B3") })
            {
                var query = new QueryInfo(0) { Name = "Q", DataSourceType = Core.Rehab.DataSourceType.ExternalLayer, LayerName = "Breaks", IDField = "BreakID" };
                using var form = new frmCreateQuery();
                Assert.True(await form.Init(query, true));
                // The filter control's criteria replace this typed expression before saving; the
                // Is Not Null case selecting all three ids shows that the save takes the criteria.
                await form.SetSavedQuerySemanticValueAsync("expression", "BreakID = 'B1'");
                var editor = ImportEditFormTests.Field<QueryEditorControl>(form, "queryEditor");
                ImportEditFormTests.Field<DevExpress.XtraEditors.FilterControl>(editor, "filterAdvancedQuery").FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse(criteria);
                var result = await form.InvokeSavedQuerySemanticCommandAsync("save");
                Assert.True(result.Succeeded, result.Message);
                // In the 'B1, B2' case only B3 is selected, so the comma-separated value is read
                // as a list of ids.
                Assert.Equal(selected, string.Join(",", new[] { "B1", "B2", "B3" }.Where(id => query.QueryRecoard(new { BreakID = id }))));
            }
        }
        finally { System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall; }
    }

    [Fact]
    public async System.Threading.Tasks.Task TheEditorListsARiskFieldsValuesInNumberOrder()
    {
        using var project = new RiskProject();
        // Scores 10, 6 and 8.5 go to P1, P2 and P3.
        var results = new[] { 10f, 6f, 8.5f }.Select((score, i) => new Core.Risk.RiskResult { AssetId = "P" + (i + 1), RiskScore = score }).ToList();
        Assert.True(project.Service.SaveRiskInfoToDB(RiskProject.PipeType, new Core.Risk.RiskInfo { Name = "R", RiskResults = results }));
        bool bAutoInstall = System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall;
        System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            var query = new QueryInfo(RiskProject.PipeType) { Name = "Q", DataSourceType = Core.Rehab.DataSourceType.Risk, LayerName = "Risk" };
            using var form = new frmCreateQuery();
            Assert.True(await form.Init(query, true));
            var editor = ImportEditFormTests.Field<QueryEditorControl>(form, "queryEditor");
            ImportEditFormTests.Field<DevExpress.XtraEditors.FilterControl>(editor, "filterAdvancedQuery").FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse("[RiskScore] > 7");
            var candidates = ImportEditFormTests.Field<System.Collections.IDictionary>(editor, "m_pAdvancedValueCandidates");
            // The candidates fill in asynchronously after the criteria change, so they are polled
            // every 100 ms, up to 50 times (5 s).
            for (int i = 0; i < 50 && candidates.Count == 0; i++) await System.Threading.Tasks.Task.Delay(100);
            var result = candidates.Values.Cast<object>().Single();
            // Numeric order gives 6,8.5,10, where text order would give 10,6,8.5.
            Assert.Equal("6,8.5,10", string.Join(",", (System.Collections.Generic.List<string>)result.GetType().GetProperty("Values").GetValue(result)));
        }
        finally { System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall; }
    }
}
