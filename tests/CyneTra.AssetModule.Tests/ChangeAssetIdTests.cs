/*
 * Drives the Change Asset ID form end to end against a temporary project. The constructor builds a
 * file geodatabase holding two pipe features, P1 and P2, and a water twin with the same pipes. It
 * also opens a map pane that shows them and points the asset registry's data path at that folder.
 * Each test opens the form through AssetFormTests.Drive, enters P1 to P9 in the first grid row,
 * clicks Change IDs from a posted call, and then answers or closes the question that follows.
 * Messages raised on the shared event aggregator are collected in messages, and they are how the
 * tests learn that a change finished. Dispose closes the module's forms and the pane and clears
 * the twin and registry it set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.AssetModule.Tests;

/// <summary>The Data Explorer's "Change Asset ID" on a water twin whose mains are in the project's own Model.gdb.</summary>
[Collection("Risk")]
public sealed class ChangeAssetIdTests : IDisposable
{
    /// <summary>
    /// Unique for each test instance: Guid format N gives 32 hex digits without hyphens, so
    /// repeated runs do not share a geodatabase.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "cynetra-changeid-" + Guid.NewGuid().ToString("N"));
    private readonly FeatureClass pipes;
    /// <summary>
    /// Filled by the OnMsgEvent subscription in the constructor; the tests poll it to learn when
    /// the change has reported its total.
    /// </summary>
    internal readonly List<string> messages = new();
    private readonly Pane pane;

    public ChangeAssetIdTests()
    {
        TestBootstrapper.Start();
        Directory.CreateDirectory(folder);
        // An empty .aprx file is enough for Project.OpenAsync here; the project key and path then
        // point at the folder that also holds Model.gdb.
        File.WriteAllText(Path.Combine(folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(folder, "Site.aprx")).Wait();
        ProjectService.GetInstance().SetProjectKey(Path.Combine(folder, "Site.aprx"));
        ProjectService.GetInstance().SetProjectPath(folder);
        var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(folder + "\\Model.gdb")));
        var schema = new SchemaBuilder(gdb);
        // One polyline class with a 20-character FacilityID; its name matches the layer created
        // below.
        schema.Create(new FeatureClassDescription("wPressurizedMain", new[] { FieldDescription.CreateStringField("FacilityID", 20) }, new ShapeDescription(GeometryType.Polyline, SpatialReferences.WebMercator)));
        Assert.True(schema.Build());
        pipes = gdb.OpenDataset<FeatureClass>("wPressurizedMain");
        var model = new WaterModelInfo();
        // Each ID is written both as a feature and as a twin pipe, in the same order, so the twin
        // starts as P1, P2.
        foreach (string id in new[] { "P1", "P2" })
        {
            using var buffer = pipes.CreateRowBuffer();
            buffer["FacilityID"] = id;
            buffer["SHAPE"] = PolylineBuilderEx.CreatePolyline(new[] { MapPointBuilderEx.CreateMapPoint(0, 0), MapPointBuilderEx.CreateMapPoint(100, 0) }, SpatialReferences.WebMercator);
            pipes.CreateRow(buffer).Dispose();
            model.Pipes.Add(new Pipe { AssetId = id });
        }
        var map = MapFactory.Instance.CreateMap("Network");
        LayerFactory.Instance.CreateFeatureLayer(pipes, map, 0, "wPressurizedMain");
        pane = (Pane)FrameworkApplication.Panes.CreateMapPaneAsync(map).Result;
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetDataPath = folder };
        // Creates the model service only when none exists yet; the next line relies on GetInstance
        // returning one.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        ModelService.GetInstance().ModelInfo = model;
        var events = (Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null);
        events.GetEvent<Core.Events.OnMsgEvent>().Subscribe(m => messages.Add(m.Description));
    }

    public void Dispose()
    {
        // ToArray copies the forms first, because disposing a form removes it from OpenForms while
        // the loop would still be enumerating it.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
        pane.Close();
        // Clears the shared services so the next test in the collection starts without this twin
        // or data path.
        ModelService.GetInstance().ModelInfo = null;
        AssetService.GetInstance().AssetRegInfo = null;
    }

    [Fact]
    public void AMainsNewIdIsWrittenToTheTwinAndItsFeature()
    {
        // The user types the main's new ID into the first row, clicks Change IDs and confirms.
        AssetFormTests.Drive(AssetModule.ChangeID, forms =>
        {
            // Returns false until the form has appeared, so this step is tried again later.
            var form = forms.OfType<frmChangeAssetID>().SingleOrDefault();
            if (form == null) return false;
            var items = ((ToolStrip)form.Controls.Find("toolStrip1", true).Single()).Items;
            ((ToolStripComboBox)items["cmbAssetType"]).SelectedIndex = (int)WaterAssetType.Pipe;
            // The grid is bound to a list of records; editing the first one sets what the click
            // will read.
            var row = ((List<Utl.Record>)((DevExpress.XtraGrid.GridControl)form.Controls.Find("gridControl1", true).Single()).DataSource)[0];
            (row.OriginalID, row.NewID) = ("P1", "P9");
            // Clicked after this step, so that the next one can answer the question it asks.
            form.BeginInvoke(new Action(items["btnChangeID"].PerformClick));
            return true;
        }, HydraulicTests.Answer("Yes"), forms =>
        {
            // The total message comes only after the confirmation was answered and the change ran.
            if (!messages.Any(m => m.StartsWith("Total changed IDs"))) return false;
            forms.OfType<frmChangeAssetID>().Single().Close();
            return true;
        });

        Assert.Contains("Total changed IDs: 1", messages);
        // P1 is renamed in place, so the twin keeps its order with P9 first.
        Assert.Equal(new[] { "P9", "P2" }, ModelService.GetInstance().ModelInfo.Pipes.Select(p => p.AssetId));
        var ids = new List<string>();
        QueuedTask.Run(() =>
        {
            using var cursor = pipes.Search(null, false);
            while (cursor.MoveNext()) ids.Add((string)cursor.Current["FacilityID"]);
        }).Wait();
        // Sorted because the order in which the cursor returns rows is not what is being tested.
        Assert.Equal(new[] { "P2", "P9" }, ids.OrderBy(id => id));
    }

    [Fact]
    public void ClosingTheScenarioQuestionChangesNoId()
    {
        // With a second scenario the three-way question is asked; the user closes it instead.
        Assert.True(AssetService.GetInstance().SaveScenarioInfoToDB(new List<ScenarioInfo> { new() { Name = "Base", Parenent = "" }, new() { Name = "Other", Parenent = "Base" } }));
        // Counts polls of the last step, which bounds how long it waits for a total that should
        // not come.
        int ticks = 0;
        AssetFormTests.Drive(AssetModule.ChangeID, forms =>
        {
            var form = forms.OfType<frmChangeAssetID>().SingleOrDefault();
            if (form == null) return false;
            var items = ((ToolStrip)form.Controls.Find("toolStrip1", true).Single()).Items;
            ((ToolStripComboBox)items["cmbAssetType"]).SelectedIndex = (int)WaterAssetType.Pipe;
            var row = ((List<Utl.Record>)((DevExpress.XtraGrid.GridControl)form.Controls.Find("gridControl1", true).Single()).DataSource)[0];
            (row.OriginalID, row.NewID) = ("P1", "P9");
            form.BeginInvoke(new Action(items["btnChangeID"].PerformClick));
            return true;
        }, forms =>
        {
            // With two scenarios saved, the confirmation form appears here in place of a plain
            // Yes/No answer.
            var question = forms.OfType<frmConfirmation>().SingleOrDefault();
            if (question == null) return false;
            question.Close();
            return true;
        }, forms =>
        {
            // A change would report its total; give it two seconds to show.
            if (!messages.Any(m => m.StartsWith("Total changed IDs")) && ticks++ < 40) return false;
            // Reached once the wait runs out, or at once if a total did appear, so the assertion
            // below then fails.
            forms.OfType<frmChangeAssetID>().Single().Close();
            return true;
        });

        Assert.DoesNotContain(messages, m => m.StartsWith("Total changed IDs"));
        // The unchanged IDs and order show that closing the question cancelled the change.
        Assert.Equal(new[] { "P1", "P2" }, ModelService.GetInstance().ModelInfo.Pipes.Select(p => p.AssetId));
    }
}
