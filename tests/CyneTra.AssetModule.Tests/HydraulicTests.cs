/*
 * Drives the asset module's hydraulic and sewer editors through their real WinForms dialogs: water
 * calibration, subcatchment outlets, the inflow unit-hydrograph button, flushing sequences and the
 * licence check on network reduction. A modal call is run by RunModal, which uses a WinForms timer
 * on the same thread to hand each step the forms open at that moment, and retries a step until it
 * reports success. Answer is one such step, for message boxes. Tests that save data first call
 * OpenProject, so that reads and writes go to a new temporary folder. WatchModelCommands gathers
 * what a new ModelService publishes on its own aggregator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule.SWMM;
using CyneTra.Core.Calibration;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using ModelCmdInfo = CyneTra.Core.Water.ModelCmdInfo;
using ModelCmdType = CyneTra.Core.Water.ModelCmdType;
using CyneTra.Editor.SWMM;
using Prism.Unity;
using Xunit;

namespace CyneTra.AssetModule.Tests;

[Collection("AssetModule")]
public class HydraulicTests
{
    /// <summary>
    /// Controls.Find with searchAllChildren set looks at nested controls too, and Single throws
    /// unless exactly one control has the name, so a renamed or duplicated control fails the test
    /// here.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>
    /// Tool strip items are not controls, so Controls.Find cannot reach them; this method gathers
    /// the items of every ToolStrip in the tree and requires exactly one item with the name.
    /// </summary>
    internal static ToolStripItem FindItem(Form form, string name) =>
        AllControls(form).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == name);

    /// <summary>
    /// Recursive walk that yields each control before its descendants.
    /// </summary>
    private static IEnumerable<Control> AllControls(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

    /// <summary>The model service with the commands it publishes to the map.</summary>
    private static List<ModelCmdInfo> WatchModelCommands()
    {
        // A private aggregator keeps commands from other tests out of the list.
        var events = new Prism.Events.EventAggregator();
        var commands = new List<ModelCmdInfo>();
        events.GetEvent<OnModelCmdEvent>().Subscribe(c => commands.Add(c));
        // The service instance is not kept. Commands published on this aggregator's
        // OnModelCmdEvent keep arriving in the returned list while the test runs.
        new ModelService(events);
        return commands;
    }

    /// <summary>A started module with a project whose data folder is a fresh temporary folder.</summary>
    private static string OpenProject()
    {
        TestBootstrapper.Start();
        // The "N" format gives the GUID as 32 hex digits with no hyphens, so each call gets a
        // folder of its own.
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-hyd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetDataPath = folder };
        return folder;
    }

    /// <summary>
    /// Runs a modal call while a timer plays the user: each step gets the forms open at that
    /// moment and returns true once it has done its part.
    /// </summary>
    internal static void RunModal(Action modal, params Func<Form[], bool>[] steps)
    {
        // Index of the step still waiting. A step that returns false is tried again on the next
        // tick.
        int next = 0;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            if (next >= steps.Length) return;
            // The timer stops while a step runs, so a step that opens a nested modal loop is not
            // entered again by further ticks. The finally block restarts it even if the step
            // throws, but only while steps remain.
            timer.Stop();
            try { if (steps[next](System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())) next++; }
            finally { if (next < steps.Length) timer.Start(); }
        };
        using var ui = UiThread.Own();
        timer.Start();
        // The modal loop leaves its own context on this pooled thread; later tests post to theirs.
        var context = System.Threading.SynchronizationContext.Current;
        try { modal(); }
        finally { System.Threading.SynchronizationContext.SetSynchronizationContext(context); }
        // Fails if the modal call returned before every step had reported success.
        Assert.Equal(steps.Length, next);
    }

    /// <summary>Answers the open message box with the button of the given text.</summary>
    internal static Func<Form[], bool> Answer(string button) => forms =>
    {
        // Removing "&" drops mnemonic markers, so a button labelled "&Yes" matches "Yes". Only
        // buttons placed directly on a form are searched.
        Button yes = forms.SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text.Replace("&", "") == button);
        if (yes == null) return false;
        yes.PerformClick();
        return true;
    };

    [Fact]
    public void WaterCalibrationIsEditedInItsFormAndSavedWhenClosing()
    {
        OpenProject();
        var info = new WaterCalibrationInfo
        {
            Name = "Summer",
            RoughnessGroups = new List<RoughnessGroup> { new RoughnessGroup { Group = "Cast", Roughness = 100 }, new RoughnessGroup { Group = "PVC", Roughness = 140 } },
            PumpGroups = new List<PumpGroup> { new PumpGroup("P1") },
            Options = new WaterCalibrationOption { AutoRun = false }
        };
        // The calibration is saved first so that EditWaterCalibration can load it by name.
        Assert.True(AssetService.GetInstance().SaveWaterCalibrationInfo(info));

        RunModal(() => CalibUtl.EditWaterCalibration("Summer", false),
            forms =>
            {
                var form = forms.OfType<frmEditWaterCal>().SingleOrDefault();
                if (form == null) return false;
                var groups = Find<ListBox>(form, "lstPipeGroup");
                Assert.Equal(new[] { "Cast", "PVC" }, groups.Items.Cast<string>());
                groups.SelectedItem = "Cast";
                Find<DevExpress.XtraEditors.TrackBarControl>(form, "trackRoughness").Value = 85;
                Find<DevExpress.XtraEditors.TrackBarControl>(form, "trackPump").Value = 70;
                Find<CheckBox>(form, "chkPump").Checked = true;
                // The close is posted rather than done inside the tick, so it runs on the modal
                // loop after this step returns. The save prompt it raises is answered by the
                // Answer("Yes") step.
                form.BeginInvoke(new Action(form.Close));
                return true;
            },
            Answer("Yes"));

        WaterCalibrationInfo saved = AssetService.GetInstance().GetWaterCalibrationInfo("Summer");
        Assert.Equal("Cast", saved.ActivePipeGroup);
        Assert.Equal(85, saved.RoughnessGroups.Single(g => g.Group == "Cast").Roughness);
        // PVC keeps 140 because only the Cast group was selected when the roughness changed.
        Assert.Equal(140, saved.RoughnessGroups.Single(g => g.Group == "PVC").Roughness);
        // A pump track value of 70 is expected back as 0.7, compared to 3 decimal places.
        Assert.Equal(0.7, saved.PumpValue, 3);
        Assert.True(saved.NoChanges[0]);
    }

    [Fact]
    public void SubcatchmentOutletsAreEditedInTheGridAndSavedAsTheOutletText()
    {
        // The input "J1, J2" has a space after the comma, and the rows below expect the IDs
        // without it.
        SubcatchOutlet outlet = SubcatchOutlet.GetSubcatchOutlet("J1, J2");
        using var form = new frmSubcatchOutlet();
        Assert.True(form.Init(outlet));
        form.Show();

        // The grid's data source is the BindingList itself, so changes to the list reach the form
        // just as grid edits would.
        var rows = (BindingList<SubcatchOutletItem>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource;
        Assert.Equal(new[] { "J1", "J2" }, rows.Select(r => r.AssetId));
        rows.RemoveAt(0);
        rows.Add(new SubcatchOutletItem { AssetId = "S9" });
        // A blank ID, which the expected result shows is dropped on save.
        rows.Add(new SubcatchOutletItem { AssetId = " " });
        Find<Button>(form, "btnSave").PerformClick();

        Assert.True(form.m_bOK);
        // The form updates the outlet it was given in place, and writes it back with no space
        // after the comma.
        Assert.Same(outlet, form.m_pValue);
        Assert.Equal("J2,S9", outlet.ToString());
    }

    [Fact]
    public void TheInflowsUnitHydrographButtonOpensTheGroupInTheUnitHydrographEditor()
    {
        OpenProject();
        List<ModelCmdInfo> commands = WatchModelCommands();
        using var form = new frmInflow();
        Assert.True(form.Init(new Inflow()));
        form.Show();
        Find<TabControl>(form, "tabControl1").SelectedTab = Find<TabPage>(form, "tabPageRDII");
        // The text is set directly, so "UH1" does not need to be an item in the combo box.
        Find<ComboBox>(form, "cmbUHGroup").Text = "UH1";

        Find<Button>(form, "btnUHGroup").PerformClick();

        // Exactly one command must be published, with the typed group as its ID.
        Assert.Equal((ModelCmdType.UHGroup, "UH1"), (commands.Single().ModelCmdType, commands.Single().ID));
    }

    [Fact]
    public void FlushingSequenceIsEditedAndSavedWithItsZone()
    {
        OpenProject();
        List<ModelCmdInfo> commands = WatchModelCommands();
        var zone = new UDFZoneInfo { Name = "North" };
        zone.AddSequence(new UDFSequenceInfo { Name = "S1" });
        // The zone is saved so that EditUDFSequence can find the zone and the sequence by name.
        Assert.True(AssetService.GetInstance().SaveUDFZoneInfoToDB(zone));
        bool edited = false;

        RunModal(() => edited = UDFUtl.EditUDFSequence("North", "S1"),
            forms =>
            {
                var form = forms.OfType<frmUDFSequence>().SingleOrDefault();
                if (form == null) return false;
                Find<TextBox>(form, "txtDate").Text = "2026-05-01";
                Find<TextBox>(form, "txt1StHydrant").Text = "H7";
                Find<TextBox>(form, "txt1stMultiplier").Text = "1.5";
                // Save is a tool strip item, so FindItem is used, not Find.
                FindItem(form, "btnSave").PerformClick();
                form.BeginInvoke(new Action(form.Close));
                return true;
            });

        Assert.True(edited);
        UDFSequenceInfo saved = AssetService.GetInstance().GetUDFZoneInfo("North").Sequences.Single();
        Assert.Equal("2026-05-01", saved.FlushDate);
        Assert.Equal("H7", saved.PrimaryHydrant);
        // The text "1.5" is expected to be parsed into the float 1.5.
        Assert.Equal(1.5f, saved.PrimaryMultiplier);
        // Contains rather than Single, because the edit may publish other commands as well.
        Assert.Contains(commands, c => c.ModelCmdType == ModelCmdType.SelectUDFSeq);
    }

    [Fact]
    public void ReducingTheSewerNetworkIsRefusedWithoutASewerLicence()
    {
        var bootstrapper = TestBootstrapper.Start();
        var messages = new List<string>();
        // Messages are captured on the aggregator that the bootstrapper's container resolves, not
        // on a private one.
        var events = (Prism.Events.IEventAggregator)bootstrapper.Registry.GetContainer().Resolve(typeof(Prism.Events.IEventAggregator), null);
        events.GetEvent<OnMsgEvent>().Subscribe(m => messages.Add(m.Description));

        Skeletonizer.SkeletonizerUtl.ReduceNetwork();

        Assert.Contains("This function requires an AquaTwin Sewer license.", messages);
        // The reduction form is matched by type name and must not have been opened.
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f.GetType().Name == "frmReduceBranch");
    }
}
