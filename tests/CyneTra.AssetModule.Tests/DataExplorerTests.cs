/*
 * Tests that drive the asset module's dock panes in-process and check what their controls show.
 * DataExplorerTests writes empty analysis files into a fresh temporary project and reads the data
 * tree the pane builds from them. PropertyWindowTests clicks the property pane's buttons and reads
 * its property grids. Each test first brings up the shared singletons, through TestBootstrapper or
 * a project fixture, and holds UiThread.Own while it pumps the message loop. Private fields and
 * handlers are reached by reflection, and nested controls through the recursive AllControls walk.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The Data Explorer pane opened on a project folder the test makes.</summary>
[Collection("AssetModule")]
public class DataExplorerTests
{
    [Fact]
    public void TheDataExplorerListsTheWaterAnalysesOfTheActiveAssetType()
    {
        // The expected node keys are the group key plus the analysis name, so AssetRisk and Plan1
        // give AssetRiskPlan1. The Risk entry carries the " (Active)" suffix, while the LOF entry
        // shows its bare name.
        TreeView tree = OpenOnProject(AssetCategory.Water, (int)WaterAssetType.Pipe,
            (AssetNameType.Risk, "Plan1"), (AssetNameType.LOF, "Age"));

        Assert.Equal("Plan1 (Active)", tree.Nodes["AssetRisk"].Nodes["AssetRiskPlan1"].Text);
        Assert.Equal("Age", tree.Nodes["AssetLOF"].Nodes["AssetLOFAge"].Text);
    }

    [Fact]
    public void TheDataExplorerListsTheInspectionsOfTheActiveSewerConduits()
    {
        TreeView tree = OpenOnProject(AssetCategory.Sewer, (int)SewerAssetType.Conduit, (AssetNameType.Inspection, "CCTV2024"));

        Assert.Equal("CCTV2024 (Active)", tree.Nodes["AssetInspection"].Nodes["AssetInspectionCCTV2024"].Text);
    }

    /// <summary>Writes one analysis file per name for the active asset type, then opens the pane's asset tree.</summary>
    private static TreeView OpenOnProject(AssetCategory category, int activeAssetType, params (AssetNameType Type, string Name)[] analyses)
    {
        TestBootstrapper.Start();
        // A GUID in "N" format (32 hex digits, no hyphens) gives every call its own folder, so
        // files written by one test never show up in another's tree.
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-docwin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string key = Path.Combine(folder, "Site.aprx");
        ProjectService.GetInstance().SetProjectKey(key);
        ProjectService.GetInstance().SetProjectPath(folder + "\\Site");
        AssetService assets = AssetService.GetInstance();
        // The registration file is named after the project key, here Site.aprx.ATD. The assert
        // stops the test early, because every later step reads AssetRegInfo.
        Assert.True(assets.InitializeAssetRegInfo(key + ".ATD"));
        assets.AssetRegInfo.AssetCategory = category;
        // Only the active-type field of the chosen category is set. The other category keeps
        // whatever value it already had.
        if (category == AssetCategory.Water) assets.AssetRegInfo.WaterActiveAssetType = activeAssetType;
        else assets.AssetRegInfo.SewerActiveAssetType = activeAssetType;
        // One file per analysis, named name + ".json" inside the folder GetAssetDataPath returns
        // for the active type and analysis kind, with the minimal JSON body "{}". The tests expect
        // the node text to be the file name without its extension.
        foreach (var (type, name) in analyses)
            File.WriteAllText(Path.Combine(assets.GetAssetDataPath(activeAssetType, type), name + ".json"), "{}");

        DocWinData pane = DocWinData.Instance;
        // UpdateWindow runs after the files are written. The tree is read straight from the pane
        // afterwards, so anything written later would not be in it.
        pane.UpdateWindow();
        // The search goes through all child controls, and Single throws unless exactly one
        // treeViewData exists.
        return (TreeView)pane.Controls.Find("treeViewData", true).Single();
    }
}

/// <summary>The property window of the same project.</summary>
[Collection("AssetModule")]
public class PropertyWindowTests
{
    [Fact]
    public void TheOptionsButtonOfASewerProjectOpensItsOptionsOverEverySewerAssetType()
    {
        TestBootstrapper.Start();
        // The model module creates the model service in the add-in.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // A sewer registration with a unique data path is enough for the options window. No
        // project files are written for this test.
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetCategory = AssetCategory.Sewer,
            AssetDataPath = Path.Combine(Path.GetTempPath(), "cynetra-docwin-" + Guid.NewGuid().ToString("N")) };
        // A pane of this thread, which plays the user: one an earlier test made lives on that test's thread.
        DocWinProperty.Instance = null;
        DocWinProperty pane = DocWinProperty.Instance;
        // The dock pane hosts the window in the add-in; the pane outlives this host.
        using var host = new Form();
        // FormClosing removes the pane before the using block disposes the host. A Form disposes
        // the controls it still contains, so this removal keeps the pane alive.
        host.Controls.Add(pane);
        host.FormClosing += (s, e) => host.Controls.Remove(pane);
        host.Show();
        // The button is searched across every ToolStrip found at any depth. First throws if no
        // item is named btnOptions.
        ToolStripItem options = AllControls(pane).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).First(i => i.Name == "btnOptions");

        // -1 means the options form has not been seen yet. The tick handler overwrites it with the
        // combo box's item count.
        int nAssetTypes = -1;
        using var ui = UiThread.Own();
        // If the options form is shown modally, PerformClick does not return until that form
        // closes. The timer ticks inside whichever message loop is running, so it is what finds,
        // reads and closes the form.
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // The form is matched by its type name as a string, among all open forms of the
            // process.
            Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DocWinPropertySWMMOptions");
            if (form == null) return;
            timer.Stop();
            nAssetTypes = AllControls(form).OfType<ToolStrip>().SelectMany(s2 => s2.Items.OfType<ToolStripComboBox>()).Single(c => c.Name == "cmbAssetType").Items.Count;
            form.Close();
        };
        timer.Start();
        options.PerformClick();
        // Pumps for at most 1000 × 20 ms, about 20 seconds, and stops as soon as the tick handler
        // has stored a count.
        for (int i = 0; i < 1000 && nAssetTypes < 0; i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(20); }

        host.Close();
        // Raingage + 1 counts the enum values from 0 through Raingage, one combo item per sewer
        // asset type.
        Assert.Equal((int)SewerAssetType.Raingage + 1, nAssetTypes);
    }

    /// <summary>
    /// P3 runs back from (100,0) to (0,0), so it and P1 close a loop with no valve on it ("Breaks"
    /// is the valve layer, none at a pipe end). Isolating P1 selects the loop's pipes and ends.
    /// </summary>
    [Fact]
    public void IsolatingAPipeOnALoopWithoutValvesSelectsTheLoopsPipes()
    {
        using var project = new NetworkToolsProject();
        using (var buffer = project.Pipes.CreateRowBuffer())
        {
            buffer["FacilityID"] = "P3";
            buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(100, 0, SpatialReferences.WebMercator), MapPointBuilderEx.CreateMapPoint(0, 0, SpatialReferences.WebMercator) }, SpatialReferences.WebMercator);
            project.Pipes.CreateRow(buffer).Dispose();
        }
        // The valve layer is named "Breaks", which (as the summary says) has no feature at a pipe
        // end. The loop therefore has no valve to stop the isolation.
        project.Service.AssetRegInfo.IsolationValveLayer = "Breaks";
        // Resetting Instance makes the getter build a new pane on this test's thread.
        DocWinProperty.Instance = null;
        DocWinProperty pane = DocWinProperty.Instance;
        // The general grid is given layer wPressurizedMain and FacilityID P1, the feature the
        // isolation button is expected to act on.
        Field<PropertyGrid>(pane, "propertyGridGeneral").SelectedObject = new CyneTra.Core.Utl.CustomClass { new("LayerName", "Layer Name", "(ID)", "wPressurizedMain", typeof(string)), new("FacilityID", "FacilityID", "(ID)", "P1", typeof(string)) };
        var pipes = MapView.Active.Map.FindLayers("wPressurizedMain").OfType<FeatureLayer>().Single();

        using var ui = UiThread.Own();
        // The click handler is private, so it is invoked by reflection with a null sender and
        // empty event arguments.
        typeof(DocWinProperty).GetMethod("btnIsolation_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(pane, new object[] { null, EventArgs.Empty });
        // Polls for up to 500 × 20 ms until at least the two loop pipes are selected, pumping
        // messages between checks.
        for (int i = 0; i < 500 && pipes.SelectionCount < 2; i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(20); }

        using var selected = pipes.GetSelection().Search();
        var ids = new System.Collections.Generic.List<string>();
        while (selected.MoveNext()) ids.Add((string)selected.Current["FacilityID"]);
        // The ids are sorted before comparing, so the order of the selection cursor does not
        // matter.
        Assert.Equal(new[] { "P1", "P3" }, ids.OrderBy(id => id));
    }

    /// <summary>The risk analysis rates P2 by age (its LOF) and size (its COF); the Risk tab shows each under its own caption.</summary>
    [Fact]
    public void TheRiskTabShowsEachLofAndCofScoreUnderItsOwnCaption()
    {
        using var project = new RiskProject();
        // One result row for P2 with LOF1 = 6 and COF1 = 5, under LOF "Age" and COF "Size".
        Assert.True(project.Service.SaveRiskInfoToDB(new CyneTra.Core.Risk.RiskInfo { Name = "Base", LOFList = new() { "Age" }, COFList = new() { "Size" },
            RiskResults = new() { new CyneTra.Core.Risk.RiskResult { AssetId = "P2", LOF1 = 6, COF1 = 5 } } }));
        project.Service.ResetRiskData();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        DocWinProperty.Instance = null;
        DocWinProperty pane = DocWinProperty.Instance;
        // Pump waits on what ReadAssetData returns and yields its boolean result, which is
        // asserted true.
        using (UiThread.Own()) Assert.True(NetworkToolsProject.Pump(pane.ReadAssetData(RiskProject.PipeType, "P2")));

        var rows = ((CyneTra.Core.Utl.CustomClass)Field<PropertyGrid>(pane, "propertyGridRisk").SelectedObject).Cast<CyneTra.Core.Utl.CustomProperty>().ToDictionary(p => p.Name);
        // The first LOF score is keyed "LOF0", zero-based although it comes from LOF1. It appears
        // as the float 6f under category "LOF" with the caption "Age".
        Assert.Equal(("LOF", "Age", (object)6f), (rows["LOF0"].Category, rows["LOF0"].DisplayName, rows["LOF0"].Value));
        Assert.Equal(("COF", "Size", (object)5f), (rows["COF0"].Category, rows["COF0"].DisplayName, rows["COF0"].Value));
    }

    /// <summary>
    /// Reads a private instance field by name. A misspelt name leaves GetField null, and the
    /// GetValue call then throws.
    /// </summary>
    private static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);

    /// <summary>
    /// Depth-first, pre-order walk: each control is yielded before its descendants, so controls
    /// nested at any depth are found.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
}
