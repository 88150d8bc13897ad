/*
 * Opens the analysis dialogs through the same module calls and buttons a user would, steps through
 * them with AssetFormTests.Drive, and checks what they save, select or publish. Map work goes
 * through QueuedTask: AddMain adds mains to the wPressurizedMain layer of the risk project, and
 * SelectedPipes reads its selection back, sorted. Messages subscribes to the module's message
 * event so a test can wait on, and then assert, what the tools report. Tests that set
 * ModelService's model clear it in finally, and Dispose disposes every module form still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The analysis dialogs as their callers open them: calculate field, validation, tracing, GIS export and the surge tools.</summary>
[Collection("AssetModule")]
public sealed class AnalysisFormTests : IDisposable
{
    public void Dispose()
    {
        // Only forms from the module's assembly are disposed; ToArray copies the list first
        // because disposing a form changes OpenForms.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// Controls.Find searches nested controls too; Single throws when the name is missing or used
    /// twice.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>
    /// Only items placed directly on a strip are searched; drop-down entries are reached through
    /// their owner, as btnExport's DropDownItems are below.
    /// </summary>
    private static ToolStripItem FindItem(Control root, string name) =>
        AllStrips(root).SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == name);

    /// <summary>
    /// Each control yields itself if it is a ToolStrip, then the strips found under it, so strips
    /// are found at any depth.
    /// </summary>
    private static IEnumerable<ToolStrip> AllStrips(Control root) => root.Controls.Cast<Control>().SelectMany(c => (c is ToolStrip s ? new[] { s } : new ToolStrip[0]).Concat(AllStrips(c)));

    [Fact]
    public void TheCalculateFieldMultiplierScalesTheMeasurementsOfTheRdiiCalibration()
    {
        TwinSetRdiiTests.OpenProject(AssetCategory.Sewer);
        AssetService.GetInstance().SaveRDIICalibrationInfo(new RDIICalibrationInfo
        {
            Name = "Wet",
            CalibData = new() { new CalibrationData { AssetId = "J1", DataPoints = new() { new CalibrationDataPoint { No = 1, Value = 2 }, new CalibrationDataPoint { No = 2, Value = 3 } } } }
        });

        // The click goes through BeginInvoke so it runs after the step returns; run inside the
        // step, a dialog it shows modally would hold Drive's tick and no later step could run.
        AssetFormTests.Drive(() => DocWinData.Instance.EditRDIICalibration("Wet"), forms =>
        {
            var form = forms.OfType<RDII.frmEditRDIICal>().SingleOrDefault();
            if (form == null) return false;
            form.BeginInvoke(new Action(FindItem(form, "btnCalculateField").PerformClick));
            return true;
        }, forms =>
        {
            var form = forms.OfType<frmCalculateField>().SingleOrDefault();
            if (form == null) return false;
            // Multiply is the operation offered first.
            Assert.Equal("X", Find<ComboBox>(form, "cmbOperation").Text);
            // Multiplying by 2.5 turns the values 2 and 3 into 5 and 7.5.
            Find<TextBox>(form, "txtValue").Text = "2.5";
            Find<Button>(form, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            // Waits for the calculate-field dialog to close before closing the editor.
            if (forms.OfType<frmCalculateField>().Any()) return false;
            var form = forms.OfType<RDII.frmEditRDIICal>().Single();
            form.BeginInvoke(new Action(form.Close));
            return true;
        }, HydraulicTests.Answer("Yes"));

        var saved = AssetService.GetInstance().GetRDIICalibrationInfo("Wet");
        Assert.Equal(new[] { 5.0, 7.5 }, saved.CalibData.Single().DataPoints.Select(p => p.Value));
    }

    /// <summary>The messages the module shows from now on.</summary>
    private static List<string> Messages()
    {
        // Only messages published after this call are recorded, so it is called before the tool
        // runs.
        var messages = new List<string>();
        var events = (Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null);
        events.GetEvent<Core.Events.OnMsgEvent>().Subscribe(m => messages.Add(m.Description));
        return messages;
    }

    private static FeatureLayer Pipes => (FeatureLayer)MapView.Active.Map.GetLayersAsFlattenedList().Single(l => l.Name == "wPressurizedMain");

    /// <summary>Adds a main of the given diameter along y = 0 (to toY at its end) to the risk project's pipes.</summary>
    private static void AddMain(string id, double diameter, double fromX, double toX, double toY = 0) => QueuedTask.Run(() =>
    {
        // Runs on QueuedTask because the geodatabase calls must run on ArcGIS Pro's worker; Wait
        // makes the row exist before AddMain returns.
        using var pipes = Pipes.GetFeatureClass();
        using var buffer = pipes.CreateRowBuffer();
        buffer["FacilityID"] = id;
        buffer["Diameter"] = diameter;
        // The line runs from (fromX, 0) to (toX, toY) in Web Mercator; with toY left at 0 it lies
        // along y = 0.
        buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(fromX, 0), MapPointBuilderEx.CreateMapPoint(toX, toY) }, SpatialReferences.WebMercator);
        pipes.CreateRow(buffer).Dispose();
    }).Wait();

    private static string[] SelectedPipes() => QueuedTask.Run(() =>
    {
        var ids = new List<string>();
        using var cursor = Pipes.GetSelection().Search();
        while (cursor.MoveNext()) ids.Add((string)cursor.Current["FacilityID"]);
        // Sorted, so the assertions do not depend on the cursor's order.
        return ids.OrderBy(i => i).ToArray();
    }).Result;

    [Fact]
    public void TheDifferentAttributeValidationSelectsTheConnectedPipesWhoseDiametersDiffer()
    {
        using var project = new RiskProject();
        // P1 (100) runs from 0 to 100 along y = 0; P4 (150) and P5 (150) continue it.
        AddMain("P4", 150, 100, 200);
        // Diameters differ only at x = 100 (100 against 150); P4 and P5, both 150, meet at x = 200
        // and are not reported.
        AddMain("P5", 150, 200, 300);
        var messages = Messages();

        // The run ends when the tool publishes its first message, which the last step waits for.
        AssetFormTests.Drive(GISTools.ValidateDifferentAttribute, forms =>
        {
            var form = forms.OfType<frmValidation>().SingleOrDefault();
            if (form == null) return false;
            Assert.Equal("Diameter", Find<ComboBox>(form, "cmbParameter").Text);
            Find<Button>(form, "okButton").PerformClick();
            return true;
        }, forms => messages.Count > 0);

        Assert.Equal(new[] { "2 assets have been found." }, messages);
        Assert.Equal(new[] { "P1", "P4" }, SelectedPipes());
    }

    [Fact]
    public void TheDifferentAttributeValidationAlsoComparesTwoPipesFirstMetAsNeighboursOfAnother()
    {
        using var project = new RiskProject();
        // At x = 100 P1 (100) meets P4 (150) and P6 (100), which leaves upwards.
        AddMain("P4", 150, 100, 200);
        // P6 goes from (100, 0) up to (100, 50), so three mains meet at x = 100.
        AddMain("P6", 100, 100, 100, 50);
        var messages = Messages();

        AssetFormTests.Drive(GISTools.ValidateDifferentAttribute, forms =>
        {
            var form = forms.OfType<frmValidation>().SingleOrDefault();
            if (form == null) return false;
            Find<Button>(form, "okButton").PerformClick();
            return true;
        }, forms => messages.Count > 0);

        // P6 equals P1 but differs from P4, which it meets only as a fellow neighbour of P1, so
        // all three are selected.
        Assert.Equal(new[] { "P1", "P4", "P6" }, SelectedPipes());
    }

    [Fact]
    public void TheTraceInBetweenSelectsThePipesOfThePathJoiningTheTwoNodes()
    {
        using var project = new RiskProject();
        AddMain("P4", 150, 100, 200);
        AddMain("P5", 150, 200, 300);
        // ModelService is created only if no instance exists yet; the trace reads its model below.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new Core.Water.WaterModelInfo
        {
            Junctions = new() { new Core.Water.Junction { AssetId = "J1" }, new Core.Water.Junction { AssetId = "J2", X = 100 }, new Core.Water.Junction { AssetId = "J3", X = 200 }, new Core.Water.Junction { AssetId = "J4", X = 300 } },
            Pipes = new()
            {
                new Core.Water.Pipe { AssetId = "P1", FromNodeId = "J1", ToNodeId = "J2", Length = 100 },
                new Core.Water.Pipe { AssetId = "P4", FromNodeId = "J2", ToNodeId = "J3", Length = 100 },
                new Core.Water.Pipe { AssetId = "P5", FromNodeId = "J3", ToNodeId = "J4", Length = 100 }
            }
        };
        // Junctions sit at x = 0, 100, 200 and 300, joined in a line by P1, P4 and P5.
        ModelService.GetInstance().ModelInfo = model;

        string result = null;
        try
        {
            AssetFormTests.Drive(GISTools.TraceInBetween, forms =>
            {
                var form = forms.OfType<frmAssetTraceInBetween>().SingleOrDefault();
                if (form == null) return false;
                Find<TextBox>(form, "txtStart").Text = "J1";
                Find<TextBox>(form, "txtEnd").Text = "J3";
                Find<Button>(form, "btnTrace").PerformClick();
                return true;
            }, forms =>
            {
                // Waits until the trace has selected pipes before reading the result label.
                if (SelectedPipes().Length == 0) return false;
                var form = forms.OfType<frmAssetTraceInBetween>().Single();
                result = Find<Label>(form, "lblResult").Text;
                form.Close();
                return true;
            });
        }
        finally { ModelService.GetInstance().ModelInfo = null; }

        // From J1 to J3 the path passes J1, J2 and J3 over P1 and P4; P5, beyond J3, is left out.
        Assert.Equal("3 node(s) and 2 link(s) between J1 and J3.", result);
        Assert.Equal(new[] { "P1", "P4" }, SelectedPipes());
    }

    [Fact]
    public async Task AZoneWithNoLinksYetLeavesTheOtherZonesOnThePressureZoneMap()
    {
        using var project = new RiskProject();
        ProjectService.GetInstance().SetProjectKey(System.IO.Path.Combine(project.Folder, "Zones"));
        GraphMapCompareTests.OpenRunModel(project.Service);
        bool bAutoInstall = WindowsFormsSynchronizationContext.AutoInstall;
        // AutoInstall is turned off so the awaits below do not wait on a WinForms context this
        // thread never pumps.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        try
        {
            // New has no links and High has P1, so only High can yield a zone shape.
            await PZAUtl.CreatePressureZoneMapAsync(new PZAInfo { BufferDistance = 5, Zones = new() { new ZoneInfo { Name = "New" }, new ZoneInfo { Name = "High", Links = new() { "P1" } } } });

            // One feature: the empty zone is left out and High remains.
            Assert.Equal(1, await LayerWrapper.GetCount(LayerWrapper.GetFeatureLayer("Pressure Zones")));
        }
        finally
        {
            WindowsFormsSynchronizationContext.AutoInstall = bAutoInstall;
            ModelService.GetInstance().ModelInfo = null;
        }
    }

    [Fact]
    public void ThePressureZonesOfTheLinksAreExportedIntoTheFieldMappedInThePipeLayer()
    {
        using var project = new RiskProject();
        // High links P1 and P3; P2 belongs to no zone.
        Assert.True(project.Service.SavePZAInfoToDB(new PZAInfo { Zones = new() { new ZoneInfo { Name = "High", Links = new() { "P1", "P3" } } } }));
        var messages = Messages();

        AssetFormTests.Drive(AssetModule.LuanchPressureZoneAnalysis, forms =>
        {
            var form = forms.OfType<frmPressureZoneAnalysis>().SingleOrDefault();
            if (form == null) return false;
            var export = (ToolStripDropDownItem)FindItem(form, "btnExport");
            // Posted, so the menu command runs after the step returns.
            form.BeginInvoke(new Action(export.DropDownItems["mnuLink"].PerformClick));
            return true;
        }, forms =>
        {
            var form = forms.OfType<Utl.frmExportToGIS>().SingleOrDefault();
            if (form == null) return false;
            // Maps the Zone field onto the pipe layer's Material field before exporting.
            Find<ListView>(form, "lstFieldMapping").Items.Cast<ListViewItem>().Single(i => i.Text == "Zone").Selected = true;
            Find<ListBox>(form, "lstGISField").SelectedItem = "Material";
            Find<Button>(form, "btnTwinAdd").PerformClick();
            Find<Button>(form, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            if (!messages.Any(m => m.StartsWith("Total exported"))) return false;
            // Once the export has reported its total, every form except the analysis form is
            // closed.
            foreach (var form in forms.Where(f => !(f is frmPressureZoneAnalysis))) form.Close();
            return true;
        }, forms =>
        {
            // Waits until the analysis form is the only one left.
            if (forms.Length > 1) return false;
            forms.OfType<frmPressureZoneAnalysis>().Single().Close();
            return true;
        });

        Assert.Contains("Total exported records: 2", messages);
        var materials = QueuedTask.Run(() =>
        {
            var found = new Dictionary<string, string>();
            using var cursor = Pipes.GetFeatureClass().Search();
            while (cursor.MoveNext()) found[(string)cursor.Current["FacilityID"]] = (string)cursor.Current["Material"];
            return found;
        }).Result;
        // The linked pipes take the zone name; P2 keeps its DI.
        Assert.Equal(("High", "DI", "High"), (materials["P1"], materials["P2"], materials["P3"]));
    }

    [Fact]
    public void ThePumpInertiaIsCalculatedForAnOperationChangeWhichShowsThePumpFileChosen()
    {
        using var project = new RiskProject();
        string file = null;
        int points = 0;

        // A model with L/s flow units is set for the surge editor; it is cleared in finally.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = new Core.Water.WaterModelInfo();
        model.OptionHydraulic.FlowUnit = Core.Water.FlowUnit.LPS;
        ModelService.GetInstance().ModelInfo = model;
        Assert.True(project.Service.SaveSurgeModelInfoToDB(new Core.Water.Surge.SurgeModelInfo { Name = "Trip", OperationChanges = new()
        {
            new Core.Water.Surge.SurgeOperationChange { Type = Core.Water.Surge.SurgeOperationChangeType.Pump, AssetID = "PU1", RatedFlow = 100, RatedHead = 50, RatedSpeed = 1500, Efficiency = 80 }
        } }));

        try
        {
            AssetFormTests.Drive(() => DocWinData.Instance.EditSurgeModel("Trip"), forms =>
            {
                var form = forms.OfType<Surge.frmEditSurgeModel>().SingleOrDefault();
                if (form == null) return false;
                // Each button that opens a dialog is posted, so the step returns before that
                // dialog runs.
                form.BeginInvoke(new Action(FindItem(form, "btnOperationProperties").PerformClick));
                return true;
            }, forms =>
            {
                var form = forms.OfType<Surge.frmOperationChange>().SingleOrDefault();
                if (form == null) return false;
                form.BeginInvoke(new Action(FindItem(form, "btnInertiaCalculator").PerformClick));
                return true;
            }, forms =>
            {
                var form = forms.OfType<Surge.frmInertiaCalculator>().SingleOrDefault();
                if (form == null) return false;
                Find<Button>(form, "okButton").PerformClick();
                return true;
            }, forms =>
            {
                // Waits for the inertia calculator to close before asking for the pump file.
                if (forms.OfType<Surge.frmInertiaCalculator>().Any()) return false;
                var form = forms.OfType<Surge.frmOperationChange>().Single();
                form.BeginInvoke(new Action(FindItem(form, "btnPumpFile").PerformClick));
                return true;
            }, forms =>
            {
                var form = forms.OfType<Surge.frmSurgePumpFile>().SingleOrDefault();
                if (form == null) return false;
                // The pump file name is read from the dialog's title while it is open, along with
                // the row count of its grid.
                file = form.Text;
                points = ((System.Collections.IList)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource).Count;
                form.Close();
                return true;
            }, forms =>
            {
                if (forms.OfType<Surge.frmSurgePumpFile>().Any()) return false;
                Find<Button>(forms.OfType<Surge.frmOperationChange>().Single(), "btnOK").PerformClick();
                return true;
            }, forms =>
            {
                if (forms.OfType<Surge.frmOperationChange>().Any()) return false;
                var form = forms.OfType<Surge.frmEditSurgeModel>().Single();
                form.BeginInvoke(new Action(form.Close));
                return true;
            }, HydraulicTests.Answer("Yes"));
        }
        finally { ModelService.GetInstance().ModelInfo = null; }

        // 100 L/s at 50 m and 80 %: 61.3 kW at 1500 rpm, specific speed 25.2.
        Assert.Equal("Pump File - 1_WylieStreeter_Kn_0.46", file);
        // At least one row must be listed for the chosen file.
        Assert.True(points > 0);
        var pump = project.Service.GetSurgeModelInfo("Trip").OperationChanges.Single();
        // The file named in the title is the one saved with the change, together with the
        // calculated inertia.
        Assert.Equal(("1_WylieStreeter_Kn_0.46", 1.644), (pump.PumpFile, pump.Inertia));
    }
}
