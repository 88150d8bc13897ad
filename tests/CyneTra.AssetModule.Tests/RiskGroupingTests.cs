/*
 * Runs the risk tools against a RiskProject's map and geodatabase. For grouping, sensitivity and
 * population coverage, the licence-checked entry is called first. It must publish a refusal
 * message, which Messages collects from the event aggregator, and open none of the tool's forms.
 * The form is then built directly and driven step by step: Click and Close post actions onto the
 * form's message loop, and CloseFinishedProgress closes a progress dialog once its task completes.
 * Tests that put a model on ModelService clear it again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Risk;
using CyneTra.AssetModule.SWMM;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using Xunit;
using static CyneTra.AssetModule.Tests.AssetFormTests;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.AssetModule.Tests;

/// <summary>
/// Risk grouping and risk sensitivity (behind the asset licence check, which refuses here),
/// converting a selected pipe to a valve, and the population coverage calculator (behind the
/// sewer licence check), each in the risk project's map.
/// </summary>
[Collection("Risk")]
public class RiskGroupingTests
{
    /// <summary>
    /// Searches the whole control tree under root and requires exactly one match, so a renamed or
    /// duplicated control fails at once.
    /// </summary>
    private static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    /// <summary>
    /// Tool strip items aren't controls, so this collects the items of every ToolStrip anywhere
    /// under root and requires a single item with the name.
    /// </summary>
    private static ToolStripItem FindItem(Control root, string name) =>
        AllControls(root).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == name);

    /// <summary>
    /// Lazy and depth-first: each control comes before its own descendants.
    /// </summary>
    private static IEnumerable<Control> AllControls(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

    /// <summary>
    /// Resolves the aggregator from the container and records each published description. Adds run
    /// under a lock on the list, and readers such as the coverage test take the same lock.
    /// </summary>
    private static List<string> Messages()
    {
        var messages = new List<string>();
        var events = (Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null);
        events.GetEvent<OnMsgEvent>().Subscribe(m => { lock (messages) messages.Add(m.Description); });
        return messages;
    }

    /// <summary>Closes the progress dialog once its work has ended, so no worker outlives the test.</summary>
    internal static bool CloseFinishedProgress(Form[] forms)
    {
        // Returns false, so the step is tried again, while no progress dialog is open or its
        // Completion task is still running. Two open progress dialogs make SingleOrDefault throw.
        var progress = forms.OfType<frmCreateProgressStatus>().SingleOrDefault();
        if (progress == null || !progress.Completion.IsCompleted) return false;
        progress.Close();
        return true;
    }

    /// <summary>
    /// Waits for a visible form of that type, then posts the item's click. A modal box the click
    /// opens then runs from a later message and not inside this step.
    /// </summary>
    private static Func<Form[], bool> Click<TForm>(string item) where TForm : Form => forms =>
    {
        var form = forms.OfType<TForm>().SingleOrDefault();
        if (form == null || !form.Visible) return false;
        form.BeginInvoke(new Action(FindItem(form, item).PerformClick));
        return true;
    };

    /// <summary>
    /// Unlike Click, this step doesn't wait for the form to be visible before posting Close.
    /// </summary>
    private static Func<Form[], bool> Close<TForm>() where TForm : Form => forms =>
    {
        var form = forms.OfType<TForm>().SingleOrDefault();
        if (form == null) return false;
        form.BeginInvoke(new Action(form.Close));
        return true;
    };

    /// <summary>Adds a feature class of the given fields to the project's geodatabase and a layer of it to the map.</summary>
    private static FeatureClass AddLayer(RiskProject project, string name, GeometryType shape, params FieldDescription[] fields)
    {
        // The class is created in the project folder's water.gdb with Web Mercator shapes; a false
        // from Build fails the test at once.
        using var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "water.gdb"))));
        var builder = new SchemaBuilder(gdb);
        builder.Create(new FeatureClassDescription(name, fields, new ShapeDescription(shape, SpatialReferences.WebMercator)));
        Assert.True(builder.Build());
        var featureClass = gdb.OpenDataset<FeatureClass>(name);
        // Inserted at index 0 of the active map under the class name, so Layer(name) finds it.
        LayerFactory.Instance.CreateFeatureLayer(featureClass, MapView.Active.Map, 0, name);
        return featureClass;
    }

    /// <summary>
    /// Single requires exactly one feature layer with that name in the active map.
    /// </summary>
    private static FeatureLayer Layer(string name) => MapView.Active.Map.FindLayers(name).OfType<FeatureLayer>().Single();

    [Fact]
    public void RiskGroupingGroupsTheRiskResultsByTheGroupFieldAndSavesThem()
    {
        using var project = new RiskProject();
        var service = project.Service;
        // P1 and P2 are both cast iron.
        QueuedTask.Run(() =>
        {
            // The row edit runs on QueuedTask and Wait blocks until it is stored, so the grouping
            // reads P2 as CI.
            using var rows = Layer("wPressurizedMain").Search();
            while (rows.MoveNext())
                if ((string)rows.Current["FacilityID"] == "P2") { rows.Current["Material"] = "CI"; rows.Current.Store(); }
        }).Wait();
        Assert.True(service.SaveRiskInfoToDB(new RiskInfo
        {
            Name = "Base",
            RiskResults = new List<RiskResult>
            {
                new RiskResult { AssetId = "P1", RiskScore = 20, RiskLevel = RiskLevel.Medium },
                new RiskResult { AssetId = "P2", RiskScore = 40, RiskLevel = RiskLevel.High },
                new RiskResult { AssetId = "P3", RiskScore = 10, RiskLevel = RiskLevel.Low }
            },
            RiskGroupingInfo = new RiskGroupInfo { GroupField = "Material" }
        }));
        var messages = Messages();

        // Called through the licence-checked entry; here it only publishes the refusal.
        RiskUtl.EditRiskGrouping("Base");

        Assert.Contains("It requires an AquaTwin Asset license to launch Risk Grouping.", messages);
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmEditRiskGrouping || f is frmCreateProgressStatus);

        // Behind the check: the form on the stored risk, run, then closed with Yes to save.
        var form = new frmEditRiskGrouping();
        Assert.True(form.Init(service.GetRiskInfo("Base")));
        // Steps: click Run, close the progress dialog once it has finished, close the editor, and
        // answer Yes to save.
        Drive(() => form.ShowDialog(), Click<frmEditRiskGrouping>("btnRun"), CloseFinishedProgress, Close<frmEditRiskGrouping>(), HydraulicTests.Answer("Yes"));

        // Read back from the service, so these asserts check what was saved rather than the form's
        // copy.
        var groups = service.GetRiskInfo("Base").RiskGroupingInfo.RiskGroupResults.ToDictionary(g => g.Name);
        Assert.Equal(new[] { "CI", "PVC" }, groups.Keys.OrderBy(k => k));
        Assert.Equal(new[] { "P1", "P2" }, groups["CI"].RiskResults.Select(r => r.AssetId));
        // The precision argument compares Length after rounding to one decimal place.
        Assert.Equal(200, groups["CI"].Length, 1);
        // CI holds P1 (20) and P2 (40), so its maximum is 40 with P2's High level; PVC holds only
        // P3, so its maximum is 10.
        Assert.Equal(40, groups["CI"].MaxRisk);
        Assert.Equal(RiskLevel.High, groups["CI"].MaxRiskLevel);
        Assert.Equal(10, groups["PVC"].MaxRisk);
    }

    [Fact]
    public void RiskGroupingByTheFieldChosenInItsOptionsGroupsByThatField()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveRiskInfoToDB(new RiskInfo
        {
            Name = "Base",
            RiskResults = new List<RiskResult> { new() { AssetId = "P1", RiskScore = 20 }, new() { AssetId = "P2", RiskScore = 40 }, new() { AssetId = "P3", RiskScore = 10 } },
            RiskGroupingInfo = new RiskGroupInfo()
        }));
        var form = new frmEditRiskGrouping();
        Assert.True(form.Init(project.Service.GetRiskInfo("Base")));

        Drive(() => form.ShowDialog(), Click<frmEditRiskGrouping>("btnOptions"),
            forms =>
            {
                var options = forms.OfType<frmRiskGroupingOptions>().SingleOrDefault();
                // Retried until the field list contains Material, so the choice is made only after
                // the list has been filled.
                if (options == null || !Find<ComboBox>(options, "cmbField").Items.Contains("Material")) return false;
                Find<RadioButton>(options, "optField").Checked = true;
                Find<ComboBox>(options, "cmbField").SelectedItem = "Material";
                Find<Button>(options, "okButton").PerformClick();
                return true;
            },
            Click<frmEditRiskGrouping>("btnRun"), CloseFinishedProgress, Close<frmEditRiskGrouping>(), HydraulicTests.Answer("Yes"));

        var groups = project.Service.GetRiskInfo("Base").RiskGroupingInfo.RiskGroupResults;
        // Without the first test's edit to P2, grouping by Material gives three names.
        Assert.Equal(new[] { "CI", "DI", "PVC" }, groups.Select(g => g.Name).OrderBy(n => n));
    }

    [Fact]
    public void CancellingARiskGroupingRunKeepsTheGroupsItHadBefore()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveRiskInfoToDB(new RiskInfo
        {
            Name = "Base",
            RiskResults = new List<RiskResult> { new() { AssetId = "P1", RiskScore = 20 }, new() { AssetId = "P2", RiskScore = 40 } },
            RiskGroupingInfo = new RiskGroupInfo { GroupField = "Material", RiskGroupResults = new List<RiskGroupResult> { new() { Name = "Old" } } }
        }));
        // The same object passed to Init is checked at the end, so the assert sees what the form
        // did to it and not a fresh read.
        var risk = project.Service.GetRiskInfo("Base");
        var form = new frmEditRiskGrouping();
        Assert.True(form.Init(risk));
        // The map's worker is held until Cancel is clicked, so the run stops before its first feature.
        using var hold = new ManualResetEventSlim();
        frmCreateProgressStatus progress = null;

        Drive(() => form.ShowDialog(),
            forms =>
            {
                if (!forms.OfType<frmEditRiskGrouping>().Any(f => f.Visible)) return false;
                // Queued before Run is clicked, so this blocking job sits ahead of the grouping's
                // own map work; it is never awaited.
                QueuedTask.Run(() => hold.Wait());
                return true;
            },
            Click<frmEditRiskGrouping>("btnRun"),
            forms =>
            {
                progress = forms.OfType<frmCreateProgressStatus>().SingleOrDefault();
                // Cancel is pressed only once the worker is busy, and hold is released after it,
                // so the run sees the cancel before doing any map work.
                if (progress == null || !progress.BackgroundWorker.IsBusy) return false;
                Find<Button>(progress, "btnCancel").PerformClick();
                hold.Set();
                return true;
            },
            CloseFinishedProgress,
            forms =>
            {
                // progress was captured by the earlier step; its result must say Cancelled, and
                // the group list must still be just Old.
                Assert.Equal(ProgressOperationOutcome.Cancelled, progress.Completion.Result.Outcome);
                Assert.Equal(new[] { "Old" }, risk.RiskGroupingInfo.RiskGroupResults.Select(g => g.Name));
                return true;
            },
            Close<frmEditRiskGrouping>());
    }

    [Fact]
    public void RiskSensitivityAppliesTheAdjustedWeightToTheStoredScores()
    {
        using var project = new RiskProject();
        var service = project.Service;
        // LOF by age (scores 10, 6 and 2), COF by diameter, and a risk run of both.
        Assert.True(AssetAnalysisRunService.RunLofCof(service, RiskProject.AttributeItem("Age", "Age", (20, 2), (50, 6), (200, 10)), isCof: false).Success);
        Assert.True(AssetAnalysisRunService.RunLofCof(service, RiskProject.AttributeItem("Size", "Diameter", (200, 2), (400, 5), (1000, 10)), isCof: true).Success);
        Assert.True(AssetAnalysisRunService.RunRisk(service, new RiskInfo
        {
            Name = "Base", LOFList = new List<string> { "Age" }, COFList = new List<string> { "Size" }, LOFDataSource = 1,
            RiskCaculationMethod = RiskCalcMethod.Normalization, RiskMatrices = RiskMatrix.GetRiskMatrixSeed()
        }).Success);
        var messages = Messages();

        // The entry refuses and opens no sensitivity form.
        RiskUtl.EditRiskSensitivity("Base");

        Assert.Contains("It requires an AquaTwin Asset license to launch Risk Sensibility.", messages);
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmEditRiskSensitivity);

        // Behind the check: the LOF weight moved from 1 to 2 and applied, then closed with No.
        var form = new frmEditRiskSensitivity();
        // Init runs inside the action, so a false result skips ShowDialog. The first step closes
        // the progress dialog that opening the form brings up.
        Drive(() => { if (form.Init(service.GetRiskSensibilityInfo(), "Base")) form.ShowDialog(); },
            CloseFinishedProgress,
            forms =>
            {
                if (!forms.Contains(form) || !form.Visible) return false;
                Find<ListBox>(form, "lstLOFParameter").SelectedItem = "Age";
                // The slider runs at 100 steps per unit of weight, so 200 sets the LOF weight to
                // 2.
                Find<DevExpress.XtraEditors.TrackBarControl>(form, "trackLOF").Value = 200;
                return true;
            },
            Click<frmEditRiskSensitivity>("btnApplyModel"), HydraulicTests.Answer("Yes"),
            Close<frmEditRiskSensitivity>(), HydraulicTests.Answer("No"));

        // The Age scores 10, 6 and 2 are multiplied by the weight of 2, giving 20, 12 and 4 for
        // P1, P2 and P3.
        var lof = RiskUtl.GetLOFCOFInfo(true, "Age", true);
        Assert.Equal(2f, lof.Weight);
        Assert.Equal(new[] { 20f, 12f, 4f }, new[] { "P1", "P2", "P3" }.Select(id => lof.Results.Single(r => r.AssetId == id).Score));
        Assert.Contains("LOF weighting factors updated: 1", messages);
    }

    [Fact]
    public void RiskSensitivityShowsAStoredWeightOnItsOwnSliderStep()
    {
        using var project = new RiskProject();
        var service = project.Service;
        Assert.True(AssetAnalysisRunService.RunLofCof(service, RiskProject.AttributeItem("Age", "Age", (20, 2), (50, 6), (200, 10)), isCof: false).Success);
        Assert.True(AssetAnalysisRunService.RunLofCof(service, RiskProject.AttributeItem("Size", "Diameter", (200, 2), (400, 5), (1000, 10)), isCof: true).Success);
        Assert.True(AssetAnalysisRunService.RunRisk(service, new RiskInfo
        {
            Name = "Base", LOFList = new List<string> { "Age" }, COFList = new List<string> { "Size" }, LOFDataSource = 1,
            RiskCaculationMethod = RiskCalcMethod.Normalization, RiskMatrices = RiskMatrix.GetRiskMatrixSeed()
        }).Success);
        var info = service.GetRiskSensibilityInfo();
        // Only Age's stored weight is replaced, with a value that doesn't scale exactly to a whole
        // slider step.
        info.LOFWeights = new List<WeightInfo> { new WeightInfo { Name = "Age", Weight = 0.29, Enable = true } };
        var form = new frmEditRiskSensitivity();
        int nSlider = 0;
        Drive(() => { if (form.Init(info, "Base")) form.ShowDialog(); },
            CloseFinishedProgress,
            forms =>
            {
                if (!forms.Contains(form) || !form.Visible) return false;
                Find<ListBox>(form, "lstLOFParameter").SelectedItem = "Age";
                // Read after Age is selected, so the slider shows Age's stored weight.
                nSlider = Find<DevExpress.XtraEditors.TrackBarControl>(form, "trackLOF").Value;
                return true;
            },
            Close<frmEditRiskSensitivity>(), HydraulicTests.Answer("No"));

        // A stored 0.29 (28.999… once scaled) sits on step 29, not one below it.
        Assert.Equal(29, nSlider);
    }

    [Fact]
    public void ConvertingTheSelectedPipeMakesItAValveInTheModelAndTheMap()
    {
        using var project = new RiskProject();
        // The valve layer has only a FacilityID field, which is enough for the converted feature's
        // id.
        AddLayer(project, "wControlValve", GeometryType.Polyline, FieldDescription.CreateStringField("FacilityID", 20));
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var points = new List<Vertix> { new Vertix(0, 0), new Vertix(100, 0) };
        // Every other element list is set to an empty list rather than left null.
        ModelService.GetInstance().ModelInfo = new CyneTra.Core.Water.WaterModelInfo
        {
            Junctions = new(), Tanks = new(), Reservoirs = new(), Pumps = new(), Valves = new(),
            Pipes = new() { new CyneTra.Core.Water.Pipe { AssetId = "P1", FromNodeId = "J1", ToNodeId = "J2", Points = points } }
        };
        var pipes = Layer("wPressurizedMain");
        // The conversion acts on the map selection, so P1 is selected on QueuedTask before the
        // form opens.
        QueuedTask.Run(() => pipes.Select(new QueryFilter { WhereClause = "FacilityID = 'P1'" })).Wait();
        try
        {
            Drive(() => AssetModule.ConvertAssetType(false),
                forms =>
                {
                    var form = forms.OfType<frmChangeAssetType>().SingleOrDefault();
                    if (form == null) return false;
                    Find<ComboBox>(form, "cmbTo").SelectedItem = "Valve";
                    form.BeginInvoke(new Action(Find<Button>(form, "btnOK").PerformClick));
                    return true;
                },
                HydraulicTests.Answer("Yes"),
                // The property pane's refresh after the conversion needs WPF, which Mono lacks: the form stays open.
                forms =>
                {
                    // Waits until the model holds a valve, which shows that the conversion has
                    // run.
                    if (ModelService.GetInstance().ModelInfo.Valves.Count < 1) return false;
                    forms.OfType<frmChangeAssetType>().SingleOrDefault()?.Close();
                    return true;
                });

            var model = ModelService.GetInstance().ModelInfo;
            Assert.DoesNotContain(model.Pipes, p => p.AssetId == "P1");
            var valve = Assert.Single(model.Valves);
            // The valve keeps the pipe's id and both of its end nodes.
            Assert.Equal(("P1", "J1", "J2"), (valve.AssetId, valve.FromNodeId, valve.ToNodeId));
            // Reads every FacilityID in layer order on QueuedTask; Result blocks until the read is
            // done.
            string[] Ids(FeatureLayer layer) => QueuedTask.Run(() =>
            {
                using var rows = layer.Search();
                var ids = new List<string>();
                while (rows.MoveNext()) ids.Add((string)rows.Current["FacilityID"]);
                return ids.ToArray();
            }).Result;
            // P1 leaves the pipe layer and appears in the valve layer, while P2 and P3 stay where
            // they were.
            Assert.Equal(new[] { "P2", "P3" }, Ids(pipes));
            Assert.Equal(new[] { "P1" }, Ids(Layer("wControlValve")));
        }
        finally { ModelService.GetInstance().ModelInfo = null; }
    }

    [Fact]
    public void PopulationCoverageCarriesEachJunctionsPopulationDownstreamToTheConduits()
    {
        using var project = new RiskProject();
        var people = AddLayer(project, "Population", GeometryType.Point, FieldDescription.CreateStringField("NodeID", 20), new FieldDescription("Pop", FieldType.Double));
        // X9 names no junction in the model, so its 70 must appear in no conduit.
        foreach (var (id, pop) in new[] { ("J1", 100.0), ("J2", 50.0), ("X9", 70.0) })
        {
            using var buffer = people.CreateRowBuffer();
            buffer["NodeID"] = id;
            buffer["Pop"] = pop;
            // Every point is at the origin, so the results below can only come from matching
            // NodeID.
            buffer["SHAPE"] = MapPointBuilderEx.CreateMapPoint(0, 0, SpatialReferences.WebMercator);
            // The created row is disposed at once; only the stored feature is needed.
            people.CreateRow(buffer).Dispose();
        }
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // J1 -> J2 -> J3 -> OUT
        var conduits = new List<CyneTra.Core.SWMM.Conduit>
        {
            new() { AssetId = "C1", FromNodeId = "J1", ToNodeId = "J2" },
            new() { AssetId = "C2", FromNodeId = "J2", ToNodeId = "J3" },
            new() { AssetId = "C3", FromNodeId = "J3", ToNodeId = "OUT" }
        };
        ModelService.GetInstance().SWMMModelInfo = new CyneTra.Core.SWMM.SWMMModelInfo
        {
            Junctions = new() { new() { AssetId = "J1" }, new() { AssetId = "J2" }, new() { AssetId = "J3" } },
            Conduits = conduits
        };
        var messages = Messages();
        try
        {
            // The tool pane's entry refuses without a sewer licence.
            typeof(DocWinData).GetMethod("treeViewTool_NodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(DocWinData.Instance, new object[] { null, new TreeNodeMouseClickEventArgs(new TreeNode { Name = "TwinBuildingPeakingPopCoverage" }, MouseButtons.Left, 2, 0, 0) });
            Assert.Contains("It requires an AquaTwin Sewer license to run this tool.", messages);
            Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmPopCoverageCalculator);

            // Behind the check: the calculator on the population layer.
            Drive(ModelWrapper.LuanchPopCoverage,
                forms =>
                {
                    var form = forms.OfType<frmPopCoverageCalculator>().SingleOrDefault();
                    if (form == null) return false;
                    Find<ComboBox>(form, "cmbTable").SelectedItem = "Population";
                    return true;
                },
                forms =>
                {
                    var form = forms.OfType<frmPopCoverageCalculator>().Single();
                    // Retried until the table's fields have filled the ID list, then the ID and
                    // population fields are chosen and Calculate is clicked.
                    if (!Find<ComboBox>(form, "cmbIDField").Items.Contains("NodeID")) return false;
                    Find<ComboBox>(form, "cmbIDField").SelectedItem = "NodeID";
                    Find<ComboBox>(form, "cmbPopulationFld").SelectedItem = "Pop";
                    Find<Button>(form, "btnCalculate").PerformClick();
                    return true;
                },
                forms =>
                {
                    // The message list is read under its lock, and the form is closed only after
                    // the result message has arrived.
                    lock (messages) if (!messages.Any(m => m.StartsWith("Population coverage set on"))) return false;
                    forms.OfType<frmPopCoverageCalculator>().Single().Close();
                    return true;
                });

            // C1 carries J1's 100, C2 carries J1 plus J2 for 150, and C3 leaves J3, which has no
            // population, so it still carries 150.
            Assert.Equal(new[] { 100.0, 150.0, 150.0 }, conduits.Select(c => c.PopCoverage));
            Assert.Contains("Population coverage set on 3 conduit(s).", messages);
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }
    }
}
