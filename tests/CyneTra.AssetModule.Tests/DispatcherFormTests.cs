/*
 * Tests of forms that the module shows through the WPF dispatcher, each driven by
 * AssetFormTests.Drive. Drive is given the action that opens the form and then a series of steps;
 * a step returns false while the form it expects is not there yet, and true once it has acted.
 * Assertions run after Drive returns, against the services and the tree the forms changed. Dispose
 * disposes any form from the module's assembly still open, so a test that fails midway leaves no
 * window behind for the next test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Info;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Forms their callers show through the WPF dispatcher: the name prompt, the confirmation and the batch information table import.</summary>
[Collection("AssetModule")]
public sealed class DispatcherFormTests : IDisposable
{
    public void Dispose()
    {
        // ToArray copies the list before disposing, because disposing a form removes it from
        // OpenForms, and changing that collection during enumeration would throw.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    [Fact]
    public void ANewProjectScenarioNamedFromTheDataTreeIsSaved()
    {
        using var project = new RiskProject();

        var tree = (TreeView)DocWinData.Instance.Controls.Find("treeViewData", true).Single();
        // The tree is emptied and given a single Project node. The new scenario node must then be
        // its only child.
        tree.Nodes.Clear();
        TreeNode projects = tree.Nodes.Add("Project", "Project Management");

        // Three steps: name the scenario Phase1 and confirm, close the grouping form, then wait
        // until no grouping form remains.
        AssetFormTests.Drive(() => DocWinData.Instance.CreateNewAssetAnalysis(AssetNameType.Project), forms =>
        {
            if (!(forms.LastOrDefault() is frmCreateNewName name)) return false;
            Find<DevExpress.XtraEditors.TextEdit>(name, "txtName").Text = "Phase1";
            Find<Button>(name, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            if (!(forms.LastOrDefault() is frmAssetProjectGrouping grouping)) return false;
            // BeginInvoke queues Close on the form's own thread, so the form does not close from
            // inside the step that found it.
            grouping.BeginInvoke(new Action(grouping.Close));
            return true;
        }, forms => !forms.OfType<frmAssetProjectGrouping>().Any());

        Assert.NotNull(project.Service.GetProjectManagementInfo(RiskProject.PipeType, "Phase1"));
        // The new node's key is AssetProject + Phase1.
        Assert.Equal(new[] { "AssetProjectPhase1" }, projects.Nodes.Cast<TreeNode>().Select(n => n.Name));
    }

    [Fact]
    public void TheInformationTablesOfAFolderAreImportedAndCounted()
    {
        using var project = new RiskProject();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var model = ModelService.GetInstance();
        var previous = model.InfoTables;
        // A fresh InfoTables collection receives the import. The previous one is put back in the
        // finally block whatever happens.
        model.InfoTables = new InfoTables();
        // The DBF file takes the name of asset type 0, in the project folder that the import form
        // is pointed at.
        string dbf = Path.Combine(project.Folder, project.Service.AssetRegInfo.GetAssetTypeName(0));
        using (var writer = new DbfWriter(dbf + ".dbf", new DbfField[] { new DbfCharacterField("ID", 10), new DbfCharacterField("CREW", 10) }, System.Text.Encoding.UTF8))
            writer.Write(new System.Collections.Generic.Dictionary<string, object> { ["ID"] = "J1", ["CREW"] = "North" });
        // The import looks for the asset type's name in upper case; the reader opens the lower case one.
        File.Copy(dbf + ".dbf", dbf + ".DBF");
        try
        {
            Label ok = null;
            AssetFormTests.Drive(Utl.CommonUtl.LaunchBatchInfoTableImport, forms =>
            {
                if (!(forms.LastOrDefault() is Utl.frmBatchImportInforTables form)) return false;
                Find<TextBox>(form, "txtFolder").Text = project.Folder;
                ok = Find<Label>(form, "lblOK");
                Find<Button>(form, "btnImport").PerformClick();
                return true;
            }, forms =>
            {
                // The OK label becomes visible only once the import has finished. Until then the
                // step keeps returning false.
                if (!ok.Visible) return false;
                var form = forms.OfType<Utl.frmBatchImportInforTables>().Single();
                form.BeginInvoke(new Action(form.Close));
                return true;
            }, forms => !forms.OfType<Utl.frmBatchImportInforTables>().Any());

            // Only the junction table is in the folder.
            Assert.Equal("1 information tables imported.", ok.Text);
            // dBase character fields are fixed width, so "North" comes back padded to 10
            // characters and is trimmed before comparing.
            Assert.Equal("North", model.GetInfoTable(0).ElmInfos["J1"].ElmInfo["CREW"].ToString().Trim());
        }
        finally { model.InfoTables = previous; }
    }

    [Fact]
    public void ANewIdConfirmedForTheCurrentScenarioOnlyIsWrittenThere()
    {
        using var site = new ChangeAssetIdTests();
        var service = AssetService.GetInstance();
        // Base.inp is written before the scenario Child is created from Base.
        File.WriteAllText(Path.Combine(service.AssetRegInfo.AssetDataPath, "Base.inp"), "[TITLE]\nBase network\n");
        Assert.True(new ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Child").Success);

        AssetFormTests.Drive(AssetModule.ChangeID, forms =>
        {
            if (!(forms.LastOrDefault() is frmChangeAssetID form)) return false;
            var items = ((ToolStrip)form.Controls.Find("toolStrip1", true).Single()).Items;
            ((ToolStripComboBox)items["cmbAssetType"]).SelectedIndex = (int)Core.Common.WaterAssetType.Pipe;
            var row = ((System.Collections.Generic.List<Utl.Record>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource)[0];
            (row.OriginalID, row.NewID) = ("P1", "P9");
            // The click is queued rather than performed here, because it raises a prompt. The next
            // step answers that prompt with "Change IDs only in the current scenario".
            form.BeginInvoke(new Action(items["btnChangeID"].PerformClick));
            return true;
        }, HydraulicTests.Answer("Change IDs only in the current scenario"), forms =>
        {
            // The step waits until the message reporting the total changed IDs has been recorded,
            // and only then closes the form.
            if (!site.messages.Any(m => m.StartsWith("Total changed IDs"))) return false;
            forms.OfType<frmChangeAssetID>().Single().Close();
            return true;
        });

        // The current scenario's pipes keep their order, with only P1 renamed: P9, then P2.
        Assert.Equal(new[] { "P9", "P2" }, ModelService.GetInstance().ModelInfo.Pipes.Select(p => p.AssetId));
    }
}
