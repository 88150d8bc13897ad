/*
 * UI tests that open the calibration, flushing zone and sequence, surge, MSX, pressure zone and
 * network data analysis editors the way the app does, edit them and then check what was saved.
 * Each test hands a runner a list of steps built with On: a step acts only once the topmost open
 * form is of the expected type and reports true when done, so the steps follow the dialogs as they
 * open and close. Clicks and closes that may open a modal dialog are posted with BeginInvoke, so
 * the step returns before the dialog blocks. Tests that set the shared ModelService model clear it
 * in finally, and Dispose disposes any form of the module left open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Calibrations, flushing (UDF) zones and sequences, surge and MSX models and pressure zones, edited in their forms as the data tree opens them.</summary>
[Collection("AssetModule")]
public sealed class CalibrationUdfFormTests : IDisposable
{
    /// <summary>
    /// Runs after every test; ToArray takes a snapshot first because disposing a form removes it
    /// from OpenForms while the loop runs.
    /// </summary>
    public void Dispose()
    {
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// Searches nested controls as well; Single throws when the name is missing or found twice, so
    /// a renamed control fails the test at once.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>
    /// Tool strip items are not in Controls, so this walks every control under root, gathers the
    /// items of each ToolStrip and picks the one with the name; none or several throw.
    /// </summary>
    private static ToolStripItem FindItem(Control root, string name) =>
        All(root).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == name);

    /// <summary>
    /// Depth first, each control listed before its children; root itself is not included.
    /// </summary>
    private static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    /// <summary>A step done once the form on top is a T (a dialog it opened has closed).</summary>
    private static Func<Form[], bool> On<T>(Action<T> act) where T : Form => forms =>
    {
        // The last form in the array counts as the one on top, so while a dialog is open above T
        // the step keeps waiting; an empty array also fails the match.
        if (!(forms.LastOrDefault() is T form)) return false;
        act(form);
        return true;
    };

    /// <summary>Clicks a tool button, posted, as it may open a dialog.</summary>
    private static Func<Form[], bool> Press<T>(string item) where T : Form => On<T>(f => f.BeginInvoke(new Action(FindItem(f, item).PerformClick)));

    /// <summary>
    /// The close is posted because closing an editor may raise a modal prompt, which the tests
    /// answer with the next step.
    /// </summary>
    private static Func<Form[], bool> Closing<T>() where T : Form => On<T>(f => f.BeginInvoke(new Action(f.Close)));

    /// <summary>
    /// Types the new name into the create-name dialog and confirms it with OK.
    /// </summary>
    private static Func<Form[], bool> Name<T>(string name) where T : frmCreateNewName => On<T>(f =>
    {
        Find<DevExpress.XtraEditors.TextEdit>(f, "txtName").Text = name;
        Find<Button>(f, "okButton").PerformClick();
    });

    /// <summary>Sets a property in the grid of an options dialog and confirms it.</summary>
    private static Func<Form[], bool> Option<T>(string property, object value) where T : Form => On<T>(f =>
    {
        // The property is set by name through its descriptor, as the grid would set it; a misspelt
        // name gives a null descriptor and the call throws.
        object view = Find<PropertyGrid>(f, "propertyGrid1").SelectedObject;
        TypeDescriptor.GetProperties(view)[property].SetValue(view, value);
        Find<Button>(f, "okButton").PerformClick();
    });

    /// <summary>
    /// Row handle 0 is the first data row; focusing it gives the following toolbar action a current
    /// row.
    /// </summary>
    private static void FocusFirstRow(Form form, string grid) =>
        ((DevExpress.XtraGrid.Views.Grid.GridView)Find<DevExpress.XtraGrid.GridControl>(form, grid).MainView).FocusedRowHandle = 0;

    /// <summary>Double-clicks the saved graph in the selection tree.</summary>
    internal static void OpenSavedGraph(string name) =>
        typeof(DocWinData).GetMethod("treeViewSelection_NodeMouseDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(DocWinData.Instance, new object[] { null, new TreeNodeMouseClickEventArgs(new TreeNode { Name = "SavedGraph" }.Nodes.Add(name, name), MouseButtons.Left, 2, 0, 0) });

    private static void UseModel(Core.Water.WaterModelInfo model)
    {
        // The constructor is relied on to register the instance, since its result is discarded; it
        // runs only while no instance exists.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        ModelService.GetInstance().ModelInfo = model;
    }

    [Fact]
    public void ANewHydrantFlowTestIsSavedWithItsResidualPressuresOptionsAndBoundaryCondition()
    {
        using var project = new RiskProject();

        // The steps name the test Hydrants, add a pressure row for J1, add a J2 reading in the
        // pressure dialog, set two options, give T1 a tank level in the boundary dialog, then
        // close the editor and answer Yes to save.
        HydraulicTests.RunModal(CalibUtl.CreateNewFireflowTest, Name<frmCreateNewCal>("Hydrants"), On<frmEditFireflowTestCal>(form =>
        {
            FindItem(form, "btnPressureAdd").PerformClick();
            FocusFirstRow(form, "gridPressure");
            ((List<FireflowTest>)Find<DevExpress.XtraGrid.GridControl>(form, "gridPressure").DataSource)[0].AssetID = "J1";
            // The asset ID is set straight on the bound list; the properties click is posted
            // because it opens the modal pressure dialog.
            form.BeginInvoke(new Action(FindItem(form, "btnPressureProperties").PerformClick));
        }), On<frmFireflowTestPressure>(form =>
        {
            var rows = (BindingList<PressureRecord>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource;
            rows.Add(new PressureRecord { NodeID = "J2", Measurement = 55 });
            // A blank row is added as well; the single reading asserted below shows it is not
            // kept.
            rows.Add(new PressureRecord());
            Find<DevExpress.XtraEditors.SimpleButton>(form, "btnSave").PerformClick();
        }), Press<frmEditFireflowTestCal>("btnOptions"), On<frmWaterCalOptions>(form =>
        {
            object view = Find<PropertyGrid>(form, "propertyGrid1").SelectedObject;
            // SteadyState is set without pressing OK; the next step works on the same options
            // dialog and its OK confirms both changes.
            TypeDescriptor.GetProperties(view)["SteadyState"].SetValue(view, true);
        }), Option<frmWaterCalOptions>("BoundaryCondition", true), Press<frmEditFireflowTestCal>("btnBoundaryCondition"),
            Option<frmWaterBoundaryCondition>("TankLevels", new List<TankLevel> { new TankLevel { AssetId = "T1", Level = 4 } }),
            Closing<frmEditFireflowTestCal>(), HydraulicTests.Answer("Yes"));

        FireflowTestCalInfo info = project.Service.GetFireflowTestInfo("Hydrants");
        Assert.True(info.Options.SteadyState && info.Options.BoundaryCondition);
        FireflowTest saved = Assert.Single(info.FireflowTests);
        Assert.Equal("J1", saved.AssetID);
        PressureRecord reading = Assert.Single(saved.PressureData);
        Assert.Equal(("J2", 55.0), (reading.NodeID, reading.Measurement));
        Assert.Equal("T1", Assert.Single(saved.BoundaryCondition.TankLevels).AssetId);
    }

    [Fact]
    public void TheHydrantFlowTestGroupsItsPipesByTheChosenFieldWithTheModelRoughness()
    {
        using var project = new RiskProject();
        // P3 is inactive, and the groups expected below hold only P1 and P2.
        UseModel(new Core.Water.WaterModelInfo { Pipes = new()
        {
            new Core.Water.Pipe { AssetId = "P1", Roughness = 100 }, new Core.Water.Pipe { AssetId = "P2", Roughness = 120 }, new Core.Water.Pipe { AssetId = "P3", Roughness = 140, Active = false }
        } });
        // The test is saved first so that EditFireflowTest opens an existing one by name.
        Assert.True(project.Service.SaveFireflowTestCalInfo(new FireflowTestCalInfo { Name = "Hydrants" }));

        try
        {
            // The bare lambda step returns true only once PipeGroups has entries, holding back the
            // close steps until the load has filled the groups.
            AssetFormTests.Drive(() => CalibUtl.EditFireflowTest("Hydrants"), Press<frmEditFireflowTestCal>("btnGrouping"), On<frmWaterCalGroup>(form =>
            {
                ((ToolStripComboBox)FindItem(form, "cmbPipeGroupField")).Text = "Material";
                ((ToolStripSplitButton)FindItem(form, "btnPipeLoad")).PerformButtonClick();
            }), forms => forms.OfType<frmWaterCalGroup>().Single().m_pDataInfo.PipeGroups.Count > 0,
                On<frmWaterCalGroup>(form => form.Close()), Closing<frmEditFireflowTestCal>(), HydraulicTests.Answer("Yes"));
        }
        finally { ModelService.GetInstance().ModelInfo = null; }

        AssetGroupInfo groups = project.Service.GetFireflowTestInfo("Hydrants").AssetGroupInfo;
        // Each active pipe is listed with the group read from the chosen Material field.
        Assert.Equal(new[] { "P1 CI", "P2 DI" }, groups.PipeGroups.Select(p => p.AssetId + " " + p.Group));
        // One roughness entry per group, each taken from its pipe's model roughness: 100 for CI
        // and 120 for DI.
        Assert.Equal(new[] { "CI 100", "DI 120" }, groups.RoughnessGroups.Select(g => g.Group + " " + g.Roughness));
    }

    [Fact]
    public void TheRoughnessRangeOfAWaterCalibrationGroupIsSavedWithTheCalibration()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveWaterCalibrationInfo(new WaterCalibrationInfo
        {
            Name = "Summer", PipeGroups = new() { new PipeGroup { AssetId = "P1", Group = "Cast" } },
            RoughnessGroups = new() { new RoughnessGroup { Group = "Cast", Roughness = 100 } }, Options = new WaterCalibrationOption { AutoRun = false }
        }));

        // The roughness dialog edits the first group's Max to 120 and saves it before the editor
        // is closed with Yes.
        HydraulicTests.RunModal(() => CalibUtl.EditWaterCalibration("Summer"), Press<frmEditWaterCal>("btnOptRoughness"), On<frmWaterCalRoughness>(form =>
        {
            ((BindingList<RoughnessGroup>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource)[0].Max = 120;
            Find<DevExpress.XtraEditors.SimpleButton>(form, "btnSave").PerformClick();
        }), Closing<frmEditWaterCal>(), HydraulicTests.Answer("Yes"));

        Assert.Equal(120, project.Service.GetWaterCalibrationInfo("Summer").RoughnessGroups.Single().Max);
    }

    [Fact]
    public void APumpSettingOfAWaterCalibrationIsSavedBackUnchanged()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveWaterCalibrationInfo(new WaterCalibrationInfo { Name = "Summer", PumpValue = 0.29, Options = new WaterCalibrationOption { AutoRun = false } }));

        // The editor is opened and closed with no edits, so the stored 0.29 has to survive the
        // load and save round trip exactly.
        HydraulicTests.RunModal(() => CalibUtl.EditWaterCalibration("Summer"), Closing<frmEditWaterCal>(), HydraulicTests.Answer("Yes"));

        Assert.Equal(0.29, project.Service.GetWaterCalibrationInfo("Summer").PumpValue);
    }

    [Fact]
    public void RdiiCalibrationOptionsSetInTheEditorAreSavedWithTheCalibration()
    {
        // A sewer project is opened through the RDII test helper rather than a RiskProject.
        TwinSetRdiiTests.OpenProject(AssetCategory.Sewer);
        AssetService.GetInstance().SaveRDIICalibrationInfo(new RDIICalibrationInfo { Name = "Wet" });

        // Population is set to 80 in the options dialog, then the editor is closed and the save
        // confirmed.
        AssetFormTests.Drive(() => DocWinData.Instance.EditRDIICalibration("Wet"), Press<RDII.frmEditRDIICal>("btnOptions"),
            Option<RDII.frmRDIICalOptions>("Population", 80), Closing<RDII.frmEditRDIICal>(), HydraulicTests.Answer("Yes"));

        Assert.Equal(80, AssetService.GetInstance().GetRDIICalibrationInfo("Wet").Population);
    }

    [Fact]
    public void MovingASliderOfANewSubcatchmentCalibrationRunsTheTwinWithTheChangeAndSavesIt()
    {
        using var project = new RiskProject();
        HydrologyEditFormTests.SewerCatchments(project);
        // The host loads the engines from <AppHome>\Bin as it starts.
        var app = AppService.GetInstance() ?? new AppService(new Prism.Events.EventAggregator());
        // AppHome is the test output folder with any trailing separator removed.
        app.SetAppHome(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
        // The short circuit loads the engines only when they are not yet loaded in this process.
        Assert.True(app.HasEngineDllLoaded() || app.LoadDlls());
        List<string> messages;
        try
        {
            // Moving the width slider to 50 is the only edit; closing with Yes saves the
            // calibration.
            messages = TwinSetRdiiTests.Messages(() => HydraulicTests.RunModal(CalibUtl.CreateNewSubcatchCalibration, Name<frmCreateNewCal>("Storm"),
                On<frmEditSubcatchCal>(f => Find<DevExpress.XtraEditors.TrackBarControl>(f, "trackWidth").Value = 50), Closing<frmEditSubcatchCal>(), HydraulicTests.Answer("Yes")));
        }
        finally { ModelService.GetInstance().SWMMModelInfo = null; }

        // The automatic run wrote the results of the exported twin, with widths 50 % up.
        Assert.Empty(messages);
        // The output file name is matched exactly as spelt here.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(project.Service.GetSubcatchCalibrationDataPath(false), "SubcatchCalibarion.out")));
        Assert.Equal(0.5, project.Service.GetSubcatchCalibrationInfo("Storm").ParameterChanges[0]);
    }

    [Fact]
    public void ANewFlushingZoneIsSavedWithItsOptionsAndTheSequenceAddedInItsEditor()
    {
        using var project = new RiskProject();
        // The editors used here need a ModelService instance even though no model is set.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());

        // The zone West gets a sequence Flush 1 from its Add button, then MinVel 2.5 from its
        // options dialog before it is closed and saved.
        HydraulicTests.RunModal(DocWinData.Instance.CreateNewUDFZone, Name<frmCreateNewUDFZone>("West"), Press<frmUDFZone>("btnAdd"),
            Name<frmCreateNewUDFSequence>("Flush 1"), On<frmUDFSequence>(form =>
            {
                Find<TextBox>(form, "txt1StHydrant").Text = "H7";
                FindItem(form, "btnSave").PerformClick();
                // The sequence form is closed by a post after its save, which brings the zone form
                // back on top for the options step.
                form.BeginInvoke(new Action(form.Close));
            }), Press<frmUDFZone>("btnOptions"), Option<frmUDFZoneOptions>("MinVel", 2.5), Closing<frmUDFZone>(), HydraulicTests.Answer("Yes"));

        UDFZoneInfo zone = project.Service.GetUDFZoneInfo("West");
        Assert.Equal(2.5, zone.MinVel);
        var sequence = Assert.Single(zone.Sequences);
        Assert.Equal(("Flush 1", "H7"), (sequence.Name, sequence.PrimaryHydrant));
    }

    // Finds the path of North's sequence S1 from the source J1 in its auto-sequence dialog, accepts
    // it and saves the sequence.
    private static void AutoSequenceFromJ1()
    {
        // The model is cleared here for both callers, even when the driven steps throw.
        try
        {
            // After Find Path the lambda step waits until the asset list has entries, so Accept is
            // pressed only once a path was found.
            AssetFormTests.Drive(() => UDFUtl.EditUDFSequence("North", "S1"), Press<frmUDFSequence>("btnAutoSequence"), On<frmUDFAutoSequence>(form =>
            {
                Find<TextBox>(form, "txtSourceNode").Text = "J1";
                Find<Button>(form, "btnFindPath").PerformClick();
            }), forms => Find<ListBox>(forms.OfType<frmUDFAutoSequence>().Single(), "lstAssets").Items.Count > 0,
                On<frmUDFAutoSequence>(form => Find<Button>(form, "btnAccept").PerformClick()), On<frmUDFSequence>(form =>
                {
                    FindItem(form, "btnSave").PerformClick();
                    form.BeginInvoke(new Action(form.Close));
                }));
        }
        finally { ModelService.GetInstance().ModelInfo = null; }
    }

    [Fact]
    public void TheAutoSequenceFlushesThePipesOnThePathFromTheHydrantToTheSource()
    {
        using var project = new RiskProject();
        // J1, J2 and J3 sit in a row at x 0, 100 and 200, joined by P1 and P2, so the path from
        // hydrant J3 back to J1 crosses both pipes.
        UseModel(new Core.Water.WaterModelInfo
        {
            Junctions = new() { new Core.Water.Junction { AssetId = "J1" }, new Core.Water.Junction { AssetId = "J2", X = 100 }, new Core.Water.Junction { AssetId = "J3", X = 200 } },
            Pipes = new() { new Core.Water.Pipe { AssetId = "P1", FromNodeId = "J1", ToNodeId = "J2" }, new Core.Water.Pipe { AssetId = "P2", FromNodeId = "J2", ToNodeId = "J3" } }
        });
        // With the digital twin as source, the primary hydrant J3 is a model junction.
        project.Service.AssetRegInfo.UDFOptions = new UDFOptions { HydrantDatasource = UDFHydrantDatasource.DigitalTwin };
        var zone = new UDFZoneInfo { Name = "North" };
        zone.AddSequence(new UDFSequenceInfo { Name = "S1", PrimaryHydrant = "J3" });
        Assert.True(project.Service.SaveUDFZoneInfoToDB(zone));

        AutoSequenceFromJ1();

        var saved = project.Service.GetUDFZoneInfo("North").Sequences.Single();
        Assert.Equal("J1", saved.SourceNode);
        // The pipes are sorted before the compare, so only which pipes are flushed is checked, not
        // their order.
        Assert.Equal(new[] { "P1", "P2" }, saved.FlushPipes.OrderBy(p => p));
    }

    [Fact]
    public void TheAutoSequenceOfALayerHydrantWhoseSourceEndsItsPipeFlushesThatPipe()
    {
        using var project = new RiskProject();
        UseModel(new Core.Water.WaterModelInfo
        {
            Junctions = new() { new Core.Water.Junction { AssetId = "J1" }, new Core.Water.Junction { AssetId = "J2", X = 100 } },
            Pipes = new() { new Core.Water.Pipe { AssetId = "P1", FromNodeId = "J1", ToNodeId = "J2" } }
        });
        // With the layer as source, the hydrant is looked up among the saved UDF hydrants, not
        // among the model's junctions.
        project.Service.AssetRegInfo.UDFOptions = new UDFOptions { HydrantDatasource = UDFHydrantDatasource.Layer };
        // H1 hangs on P1, whose from-node is the source.
        Assert.True(project.Service.SaveUDFAssetModelInfo(new UDFAssetModelInfo { Hydrants = new() { ["H1"] = new UDFHydrant { AssetId = "H1", PipeID = "P1" } } }));
        var zone = new UDFZoneInfo { Name = "North" };
        zone.AddSequence(new UDFSequenceInfo { Name = "S1", PrimaryHydrant = "H1" });
        Assert.True(project.Service.SaveUDFZoneInfoToDB(zone));

        AutoSequenceFromJ1();

        // H1's own pipe P1 is the whole path, as J1 ends that pipe.
        Assert.Equal(new[] { "P1" }, project.Service.GetUDFZoneInfo("North").Sequences.Single().FlushPipes);
    }

    [Fact]
    public void TheFlushingHydrantAndPipeEditorsAreRefusedWithoutAWaterProLicence()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveUDFZoneInfoToDB(new UDFZoneInfo { Name = "North" }));
        var messages = new List<string>();
        // The event aggregator is taken from the container so the handler sees the messages the
        // editors publish.
        var events = (Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null);
        events.GetEvent<Core.Events.OnMsgEvent>().Subscribe(m => messages.Add(m.Description));

        UDFUtl.UDFHydrantEditor();
        UDFUtl.UDFPipeEditor();

        // Each of the two editor calls must publish this exact text once.
        Assert.Equal(2, messages.Count(m => m == "It requires an AquaTwin Water Pro license to luanch UDF Editor."));
        // Neither editor form may have opened.
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmHydrantAttributes || f is frmPipeAttributes);
    }

    [Fact]
    public void ANewSurgeModelIsSavedWithTheTankSetInItsPropertiesDialog()
    {
        using var project = new RiskProject();
        UseModel(new Core.Water.WaterModelInfo());

        // The tank steps add a row, focus it and open its properties dialog with a posted click,
        // where the ID, type and diameter are set.
        AssetFormTests.Drive(DocWinData.Instance.CreateNewSurgeModel, Name<Surge.frmCreateNewSurge>("Trip2"), On<Surge.frmEditSurgeModel>(form =>
        {
            FindItem(form, "btnSurgeTankAdd").PerformClick();
            FocusFirstRow(form, "gridSurgeTank");
            form.BeginInvoke(new Action(FindItem(form, "btnSurgeTankProperty").PerformClick));
        }), On<Surge.frmSurgeTank>(form =>
        {
            Find<TextBox>(form, "txtID").Text = "J9";
            var types = Find<ComboBox>(form, "cmbType");
            // The type is chosen by its display text, which the saved tank must carry as
            // ClosedTank.
            types.SelectedItem = "Closed Tank";
            object tank = Find<PropertyGrid>(form, "propertyGrid1").SelectedObject;
            TypeDescriptor.GetProperties(tank)["TankDiameter"].SetValue(tank, 3.0);
            Find<Button>(form, "btnOK").PerformClick();
        }), Closing<Surge.frmEditSurgeModel>(), HydraulicTests.Answer("Yes"));

        var saved = Assert.Single(project.Service.GetSurgeModelInfo("Trip2").SurgeTanks);
        Assert.Equal(("J9", 3.0, Core.Water.Surge.SurgeTankType.ClosedTank), (saved.AssetID, saved.TankDiameter, saved.Type));
    }

    [Fact]
    public void ASavedSurgeGraphOpensOnTheSurgeFlowOfItsPipe()
    {
        using var project = new RiskProject();
        UseModel(new Core.Water.WaterModelInfo { Pipes = new() { new Core.Water.Pipe { AssetId = "P1", Diameter = 100 } } });
        // Writes Base.surgeout for P1 with the values 10 and 12, which the graph's first series
        // must plot in that order.
        TwinSetRdiiTests.WriteSurgeOutput(System.IO.Path.Combine(project.Folder, "Base.surgeout"), new[] { "P1" }, new[] { new[] { 10f }, new[] { 12f } });
        Assert.True(project.Service.SaveGraphInfoToDB(new List<GraphInfo> { new GraphInfo { Name = "Trip", GraphType = GraphType.Surge, AssetType = (int)WaterAssetType.Pipe, AssetId = "P1" } }));
        Surge.frmSurgeGraph form = null;

        try
        {
            // The wait holds until the workspace has a surge graph whose chart has a series bound
            // to data; form is assigned inside the condition for the asserts.
            AssetFormTests.Drive(() => OpenSavedGraph("Trip"), forms => (form = GraphWorkspaceService.CurrentWorkspace?.Graphs.OfType<Surge.frmSurgeGraph>().LastOrDefault()) != null
                && All(form).OfType<DevExpress.XtraCharts.ChartControl>().Any(c => c.Series.Count > 0 && c.Series[0].DataSource != null));
            var chart = All(form).OfType<DevExpress.XtraCharts.ChartControl>().Single();
            Assert.Equal(new[] { 10.0, 12.0 }, ((List<TSPoint>)chart.Series[0].DataSource).Select(p => p.Y));
        }
        finally
        {
            // Closing the workspace keeps an open graph from carrying into later tests.
            GraphWorkspaceService.CurrentWorkspace?.Close();
            ModelService.GetInstance().ModelInfo = null;
        }
    }

    [Fact]
    public void ASavedSurgeProfileShowsTheHeadAlongItsJunctions()
    {
        using var project = new RiskProject();
        UseModel(new Core.Water.WaterModelInfo { Junctions = new() { new Core.Water.Junction { AssetId = "J1" }, new Core.Water.Junction { AssetId = "J2", X = 100 } } });
        // Called again in finally once the model is cleared.
        DocWinData.Instance.UpdateTimeControls();
        // Surge output of two junctions, one step: a header, the names, then the heads and intrusions.
        using (var writer = new System.IO.BinaryWriter(System.IO.File.Create(System.IO.Path.Combine(project.Folder, "Base.surgeout"))))
        {
            writer.Write(1); writer.Write(2); writer.Write(0); writer.Write(0);
            writer.Write(0.0); writer.Write(0.0); writer.Write(1.0);
            // Each name is written as a fixed field of 64 characters padded with nulls.
            foreach (string node in new[] { "J1", "J2" }) writer.Write(node.PadRight(64, '\0').ToCharArray());
            // J1's head 50 and J2's 40 come first; the profile pairs them with distances 0 and
            // 100, J2's X.
            foreach (float value in new[] { 50f, 40f, 0f, 0f, 0f, 0f }) writer.Write(value);
        }
        Assert.True(project.Service.SaveGraphInfoToDB(new List<GraphInfo> { new GraphInfo { Name = "Line", GraphType = GraphType.SurgeProfile, AssetList = new() { "J1", "J2" }, Parameter = "Head" } }));
        Surge.frmSurgeGraphProfile form = null;

        try
        {
            AssetFormTests.Drive(() => OpenSavedGraph("Line"), forms => (form = GraphWorkspaceService.CurrentWorkspace?.Graphs.OfType<Surge.frmSurgeGraphProfile>().LastOrDefault()) != null);
            var head = All(form).OfType<DevExpress.XtraCharts.ChartControl>().Single().Series.Cast<DevExpress.XtraCharts.Series>().Single(s => s.Name == "Head (Base)");
            Assert.Equal(new[] { (0.0, 50f), (100, 40) }, ((IEnumerable<Surge.SurgeProfileData>)head.DataSource).Select(p => (p.Distance, p.ProfileValue)));
        }
        finally
        {
            GraphWorkspaceService.CurrentWorkspace?.Close();
            ModelService.GetInstance().ModelInfo = null;
            DocWinData.Instance.UpdateTimeControls();
        }
    }

    [Fact]
    public void ANewMsxModelIsNamedAndSavedFromItsEditor()
    {
        using var project = new RiskProject();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());

        HydraulicTests.RunModal(DocWinData.Instance.CreateNewMSXModel, Name<MSX.frmCreateNewMSX>("Decay"), Closing<MSX.frmEditMSXModel>(), HydraulicTests.Answer("Yes"));

        Assert.Equal("Decay", project.Service.GetMSXModelInfo("Decay")?.Name);
    }

    [Fact]
    public void PressureZoneOptionsAreSavedWithTheAnalysisAndItsZonesArePlotted()
    {
        using var project = new RiskProject();
        // A single zone, High, is stored with heads from 40 to 60 before the analysis opens.
        Assert.True(project.Service.SavePZAInfoToDB(new PZAInfo { Zones = new() { new ZoneInfo { Name = "High", MinHead = 40, MaxHead = 60 } } }));
        int series = 0;

        AssetFormTests.Drive(AssetModule.LuanchPressureZoneAnalysis, Press<frmPressureZoneAnalysis>("btnOptions"), Option<frmPressureZoneAnalysisOptions>("ZonePrefix", "PZ"),
            Press<frmPressureZoneAnalysis>("btnGraph"), On<frmPressureZoneAnalysisPlot>(form =>
            {
                // The series count is read before the plot is closed inside the same step.
                series = Find<DevExpress.XtraCharts.ChartControl>(form, "chart").Series.Count;
                form.Close();
            }), Closing<frmPressureZoneAnalysis>(), HydraulicTests.Answer("Yes"));

        Assert.Equal(4, series);
        Assert.Equal("PZ", project.Service.GetPZAInfo().ZonePrefix);
    }

    [Fact]
    public void ATankBetweenTwoMainsBoundsAPressureZoneOnEachSide()
    {
        using var project = new RiskProject();
        // The graph lists tanks before junctions, so the trace meets T1 first.
        UseModel(new Core.Water.WaterModelInfo
        {
            Tanks = new() { new Core.Water.Tank { AssetId = "T1", X = 100 } },
            Junctions = new() { new Core.Water.Junction { AssetId = "J1" }, new Core.Water.Junction { AssetId = "J2", X = 200 } },
            Pipes = new() { new Core.Water.Pipe { AssetId = "P1", FromNodeId = "J1", ToNodeId = "T1" }, new Core.Water.Pipe { AssetId = "P2", FromNodeId = "T1", ToNodeId = "J2" } }
        });
        // With Tanks on, a tank may bound zones; the expected zones are J1 with T1, and J2 on its
        // own.
        Assert.True(project.Service.SavePZAInfoToDB(new PZAInfo { Tanks = true }));

        try
        {
            // The run step waits until the progress form's Completion task has finished, then
            // closes that form itself.
            AssetFormTests.Drive(AssetModule.LuanchPressureZoneAnalysis, Press<frmPressureZoneAnalysis>("btnRun"), forms =>
            {
                var progress = forms.OfType<frmCreateProgressStatus>().SingleOrDefault();
                if (progress?.Completion.IsCompleted != true) return false;
                progress.Close();
                return true;
            }, Closing<frmPressureZoneAnalysis>(), HydraulicTests.Answer("Yes"));
        }
        finally { ModelService.GetInstance().ModelInfo = null; }

        // Node IDs are sorted within each zone, while the zones keep their stored order.
        Assert.Equal(new[] { "J1 T1", "J2" }, project.Service.GetPZAInfo().Zones.Select(z => string.Join(" ", z.Nodes.OrderBy(n => n))));
    }
    [Fact]
    public void NetworkDataAnalysisOptionsAreSavedWithTheProjectSettings()
    {
        using var project = new RiskProject();
        string key = System.IO.Path.Combine(project.Folder, "Risk.aprx");
        // The settings are stored next to the project key, in the file read back below.
        ProjectService.GetInstance().SetProjectKey(key);

        // The sequence ends with the close alone, with no answer step after it.
        HydraulicTests.RunModal(ModelWrapper.LuanchNetworkDataAnalysis, Press<frmNetworkDataAnalysis>("btnOptions"),
            Option<frmNetworkDataAnalysisOptions>("NDAMaxErrors", 5), Closing<frmNetworkDataAnalysis>());

        // The saved NDAMaxErrors is read straight from the settings file, not from the registry in
        // memory.
        Assert.Equal(5, AssetRegInfo.ReadData(key + ".ATD").NDAMaxErrors);
    }
}
