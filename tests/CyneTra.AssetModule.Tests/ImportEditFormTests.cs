/*
 * Opens the asset module's import and edit dialogs the way their callers do, and checks what lands
 * in the project: EU survey files, inspection ID renumbering, the token check on a vault import,
 * GIS layer attributes, import-manager mappings, information tables, saved graphs, query sets and
 * hyperlinks. Modal flows go through AssetFormTests.Drive with step functions that act on the open
 * forms and return false until they can act. Designer fields and menu items are reached by
 * reflection through Field. Dispose clears forms and information tables that a test leaves behind,
 * so later tests in the "Risk" collection do not see them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The import and edit dialogs as their callers open them: EU surveys, information tables, saved graphs, query sets and hyperlinks.</summary>
[Collection("Risk")]
public sealed class ImportEditFormTests : IDisposable
{
    public void Dispose()
    {
        // The list is copied with ToArray first, because disposing a form removes it from
        // OpenForms during the loop. Only forms from the asset module's assembly are disposed.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
        // There may be no ModelService if the test never created one.
        if (ModelService.GetInstance() != null) ModelService.GetInstance().InfoTables = null;
    }

    private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    /// <summary>A form's private control or menu item, as the designer names it.</summary>
    internal static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    [Fact]
    public void EuSurveyFilesAreImportedWithIdsAfterTheInspectionsAlreadyThere()
    {
        using var project = new SurveyProject();
        string file = Path.Combine(project.Folder, "survey.xml");
        // One inspection record holding two condition records; the assertions below expect its two
        // manholes, its direction, and both condition codes with their distances.
        File.WriteAllText(file, "<ZZA><ZB><AAA>S-2</AAA><AAD>MH-2</AAD><AAF>MH-3</AAF><AAK>A</AAK>" +
            "<ZC><A>BAB</A><I>4.5</I></ZC><ZC><A>BBA</A><I>9</I></ZC></ZB></ZZA>");
        // Inspection 7 and condition 3 are already there, so imported IDs continue from them.
        var info = new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection>
        {
            new Inspection { InspectionID = 7, Upstream_MH = "MH-1", Downstream_MH = "MH-2", Conditions = new List<Condition> { new Condition { ConditionID = 3, InspectionID = 7 } } }
        } };
        using var form = new frmPipeInspection();
        Assert.True(form.Init(info));

        AssetFormTests.Drive(Field<ToolStripItem>(form, "mnuImportEUInspection").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmEUInspectionImport>().SingleOrDefault();
            if (dialog == null) return false;
            // The file goes straight into the dialog's list, so no file picker is shown.
            Find<ListBox>(dialog, "lstFiles").Items.Add(file);
            Find<Button>(dialog, "okButton").PerformClick();
            return true;
        });

        // 8 is the highest existing inspection ID, 7, plus one.
        var imported = info.Inspections.Single(i => i.InspectionID == 8);
        Assert.Equal(("MH-2", "MH-3", "Downstream"), (imported.Upstream_MH, imported.Downstream_MH, imported.Direction));
        // Condition IDs continue after the existing 3, giving 4 and 5.
        Assert.Equal(new[] { (4L, "BAB", 4.5), (5L, "BBA", 9d) }, imported.Conditions.Select(c => (c.ConditionID, c.PACP_Code, c.Distance)));
    }

    [Fact]
    public void AnImportedInspectionWhoseIdIsTakenGetsAnIdNoOtherImportedInspectionHolds()
    {
        using var project = new SurveyProject();
        var info = new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection> { new Inspection { InspectionID = 1, Upstream_MH = "MH-1", Downstream_MH = "MH-2" } } };
        using var form = new frmPipeInspection();
        Assert.True(form.Init(info));
        // 1 is taken; the first new ID, the highest plus the batch size plus one, is 4, which the other imported inspection holds.
        var conditions = new List<Condition> { new Condition { ConditionID = 1, InspectionID = 4 }, new Condition { ConditionID = 2, InspectionID = 1 } };
        using var import = new frmImportSurveyData { m_bImport = true, m_pConditions = conditions, m_pInspections = new List<Inspection>
        {
            new Inspection { InspectionID = 4, Upstream_MH = "MH-3", Downstream_MH = "MH-4" },
            new Inspection { InspectionID = 1, Upstream_MH = "MH-5", Downstream_MH = "MH-6" }
        } };

        // Trace: the existing ID 1 is kept, and the imported 4 keeps 4 because nothing holds it.
        // The imported 1 clashes, gets 4 by the rule above, finds it held and moves to 5. The
        // condition that pointed at the imported 1 now points at 5.
        form.ApplySurveyDataImportSemanticResult(import);

        Assert.Equal(new[] { (1L, "MH-1"), (4L, "MH-3"), (5L, "MH-5") }, info.Inspections.Select(i => (i.InspectionID, i.Upstream_MH)));
        // Condition IDs themselves are unchanged; only their inspection links follow the
        // renumbering.
        Assert.Equal(new[] { (1L, 4L), (2L, 5L) }, conditions.Select(c => (c.ConditionID, c.InspectionID)));
    }

    [Fact]
    public void InspectionsImportedWithoutDefectsAreAddedToThoseAlreadyThere()
    {
        using var project = new SurveyProject();
        var info = new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection> { new Inspection { InspectionID = 1, Upstream_MH = "MH-1", Downstream_MH = "MH-2" } } };
        using var form = new frmPipeInspection();
        Assert.True(form.Init(info));
        using var import = new frmImportSurveyData { m_bImport = true, m_pConditions = new List<Condition>(), m_pInspections = new List<Inspection> { new Inspection { InspectionID = 2, Upstream_MH = "MH-3", Downstream_MH = "MH-4" } } };

        form.ApplySurveyDataImportSemanticResult(import);

        // Imported inspections are appended after the existing ones, in order.
        Assert.Equal(new[] { "MH-1", "MH-3" }, info.Inspections.Select(i => i.Upstream_MH));
    }

    /// <summary>t4 Vault itself is an outside service that no test calls: an import without a token is refused before any call.</summary>
    [Fact]
    public void AT4VaultImportWithoutATokenIsRefusedBeforeAnyCallAndImportsNothing()
    {
        using var project = new SurveyProject();
        var info = new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection>() };
        using var form = new frmPipeInspection();
        Assert.True(form.Init(info));

        string message = null;
        AssetFormTests.Drive(Field<ToolStripItem>(form, "mnuImportT4Vault").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmInspectionImport>().SingleOrDefault();
            if (dialog == null) return false;
            // The click is posted so the message box it raises opens after this step returns, and
            // is handled by the next step.
            dialog.BeginInvoke(new Action(Find<Button>(dialog, "btnOK").PerformClick));
            return true;
        }, forms =>
        {
            // The message box is matched by type name, and its text is read from its private
            // msgbox_text field.
            var box = forms.SingleOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box == null) return false;
            message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            // The next step waits until this box has gone before it cancels the dialog.
            box.Close();
            return true;
        }, forms =>
        {
            // The dialog stays open for a token; cancelling it leaves the inspections as they were.
            if (forms.Any(f => f.GetType().Name == "MessageBoxForm")) return false;
            Find<Button>(forms.OfType<frmInspectionImport>().Single(), "btnCancel").PerformClick();
            return true;
        });

        Assert.Equal("Please enter the t4 Vault access token.", message);
        Assert.Empty(info.Inspections);
    }

    /// <summary>The options of a sewer project's twin, opened on junctions, with the model's information tables.</summary>
    private static Form OpenSewerOptions(RiskProject project, InfoTables tables)
    {
        // The next line dereferences GetInstance, so a service must exist before the tables are
        // set.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        ModelService.GetInstance().InfoTables = tables;
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        var form = new DocWinPropertySWMMOptions();
        // Pump drives the asynchronous init to completion on the owned UI thread, and its result
        // must be true.
        using (UiThread.Own()) Assert.True(NetworkToolsProject.Pump(form.InitAsync(0, project.Service.AssetRegInfo, new DemandManagementInfo())));
        form.Show();
        return form;
    }

    [Fact]
    public void ALayersAttributesBecomeInformationFieldsAndValuesOfTheAssetsById()
    {
        using var project = new RiskProject();
        var tables = new InfoTables();
        using var options = OpenSewerOptions(project, tables);

        AssetFormTests.Drive(Field<ToolStripItem>(options, "mnuImportGIS").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmImportInforTableGIS>().SingleOrDefault();
            if (dialog == null) return false;
            // Choosing the layer fills the ID field list, so the next step waits until that list
            // has items.
            Find<ComboBox>(dialog, "cmbLayer").SelectedItem = "wPressurizedMain";
            return true;
        }, forms =>
        {
            var dialog = forms.OfType<frmImportInforTableGIS>().Single();
            var id = Find<ComboBox>(dialog, "cmbIDField");
            if (id.Items.Count == 0) return false;
            id.SelectedItem = "FacilityID";
            Find<Button>(dialog, "okButton").PerformClick();
            return true;
        }, forms => !forms.OfType<frmImportInforTableGIS>().Any());

        InfoTable table = tables.InfoTable(0);
        Assert.Contains("InstallYear", table.TableInfo.Fields.Select(f => f.Name));
        Assert.Equal(new[] { "P1", "P2", "P3" }, table.ElmInfos.Keys.OrderBy(k => k));
        // 1955 is the InstallYear that the layer holds for P1.
        Assert.Equal(1955, table.ElmInfos["P1"].ElmInfo["InstallYear"]);
    }

    [Fact]
    public void SavedImportSettingsForTheFirstAssetTypeShowItsFieldsWithTheirMappings()
    {
        using var project = new RiskProject();
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        using var ui = UiThread.Own();
        using var form = new frmImportManager();
        // Settings for the manhole type, with one mapping from the twin field Active to the layer
        // field Material.
        var settings = new ImportSettings { AssetType = (int)SewerAssetType.Manhole, Table = "wPressurizedMain", IDField = "FacilityID",
            TwinMappings = new Dictionary<string, string> { ["Active"] = "Material" } };

        Assert.True(NetworkToolsProject.Pump(form.InitAsync(settings)));

        var active = Find<ListView>(form, "lstTwinMapping").Items.Cast<ListViewItem>().Single(i => i.Text == "Active");
        // The mapped layer field appears in the second column of the twin field's row.
        Assert.Equal("Material", active.SubItems[1].Text);
    }

    [Fact]
    public void AWaterProjectsImportManagerOffersJunctionsWithTheirTargetFields()
    {
        using var project = new RiskProject();
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Water;
        using var ui = UiThread.Own();
        using var form = new frmImportManager();
        // Starts on Tank, so selecting Junction below has to rebuild the target list.
        Assert.True(NetworkToolsProject.Pump(form.InitAsync(new ImportSettings { AssetType = (int)WaterAssetType.Tank, Table = "wPressurizedMain", IDField = "FacilityID" })));

        var assetType = Find<ComboBox>(form, "cmbAssetType");
        assetType.SelectedItem = "Junction";

        // The combo box index matches the WaterAssetType value of the chosen type.
        Assert.Equal((int)WaterAssetType.Junction, assetType.SelectedIndex);
        var targets = Find<ListView>(form, "lstTwinMapping").Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
        Assert.Equal("Active", targets[0]);
        Assert.Contains(targets, t => t.StartsWith("EmitFlowCoeff"));
    }

    [Fact]
    public void TheInformationTableIsEditedAndSavedWithTheProject()
    {
        using var project = new RiskProject();
        var tables = new InfoTables();
        InfoTable table = tables.InfoTable(0);
        table.TableInfo = new TableInfo();
        table.TableInfo.AddField("Owner", typeof(string));
        // J1 is the only element, so it becomes the first row of the edit grid.
        table.ElmInfos["J1"] = new ElementInfo { ElmInfo = { ["Owner"] = "City" } };
        using var options = OpenSewerOptions(project, tables);

        AssetFormTests.Drive(Field<ToolStripItem>(options, "btnTable").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmEditDataTable>().SingleOrDefault();
            if (dialog == null) return false;
            ((DataTable)Find<DevExpress.XtraGrid.GridControl>(dialog, "gridControl1").DataSource).Rows[0]["Owner"] = "County";
            Find<DevExpress.XtraEditors.SimpleButton>(dialog, "btnSave").PerformClick();
            return true;
        });

        // The table is read back from its file, so the value must have been written to disk, not
        // just kept in memory.
        var saved = InfoTables.ReadData(project.Service.GetInfoTablePath(false));
        Assert.Equal("County", saved.InfoTable(0).ElmInfos["J1"].ElmInfo["Owner"]);
    }

    [Fact]
    public void AGraphIsSavedUnderTheNameGivenAndReplacesOneOfTheSameName()
    {
        // The finally block resets the shared ModelInfo and AssetRegInfo, because this project
        // setup leaves them in place for other tests.
        var service = GraphMapCompareTests.OpenProject(AssetCategory.Water);
        try
        {
            GraphMapCompareTests.OpenRunModel(service);
            // A saved graph named "Main flow" already exists.
            Assert.True(service.SaveGraphInfoToDB(new List<GraphInfo> { new GraphInfo { Name = "Main flow", AssetId = "P9" } }));
            using var form = new frmAssetGraph();
            Assert.True(form.Init(new GraphInfo { GraphType = GraphType.Time, AssetType = (int)WaterAssetType.Pipe, AssetId = "P1", Parameter = "Flow" }));
            form.Show();

            AssetFormTests.Drive(Field<ToolStripItem>(form, "btnSave").PerformClick, forms =>
            {
                var dialog = forms.OfType<frmCreateSavedGraph>().SingleOrDefault();
                if (dialog == null) return false;
                Find<DevExpress.XtraEditors.TextEdit>(dialog, "txtName").Text = "main flow";
                Find<Button>(dialog, "okButton").PerformClick();
                return true;
            });

            // The new name differs only in case, yet a single graph remains with the new name and
            // asset, so the earlier one was replaced.
            var graph = Assert.Single(service.GetGraphInfos());
            Assert.Equal(("main flow", "P1"), (graph.Name, graph.AssetId));
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void ANewQuerySetGroupsTheCheckedSavedQueries()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveQueryInfoToDB(new List<QueryInfo> { new QueryInfo(RiskProject.PipeType) { Name = "Old mains" }, new QueryInfo(RiskProject.PipeType) { Name = "Large mains" } }));
        DocWinData pane = DocWinData.Instance;
        // The tree is refreshed so that the two saved queries are listed before the query-set node
        // is selected.
        pane.RefreshSavedSelectionsAndQueries();
        var tree = Field<TreeView>(pane, "treeViewSelection");
        tree.SelectedNode = tree.Nodes["SavedQuerySet"];
        // The new-query menu is used with the query-set node selected, and the assertions expect a
        // query set to come of it.
        Assert.Equal("SavedQuerySet", tree.SelectedNode?.Name);

        AssetFormTests.Drive(Field<ToolStripItem>(pane, "mnuNewQuery").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmCreateQuerySet>().SingleOrDefault();
            if (dialog == null) return false;
            var queries = Find<CheckedListBox>(dialog, "lstQueries");
            // Only "Large mains" is checked, so the set must hold that query alone.
            queries.SetItemChecked(queries.Items.IndexOf("Large mains"), true);
            Find<Button>(dialog, "okButton").PerformClick();
            return true;
        });

        var set = Assert.Single(project.Service.GetQuerySetInfos());
        // QuerySet1 is the name the dialog gives when none is typed.
        Assert.Equal("QuerySet1", set.Name);
        Assert.Equal(new[] { "Large mains" }, set.Queries);
    }

    [Fact]
    public void TheHyperlinksOfTheShownAssetAreEditedAndSaved()
    {
        using var project = new RiskProject();
        // The singleton is reset so this test gets a new pane.
        DocWinProperty.Instance = null;
        DocWinProperty pane = DocWinProperty.Instance;
        using var host = new Form();
        host.Controls.Add(pane);
        // The pane is taken off the host before it closes, so closing the host does not dispose
        // the shared pane with it.
        host.FormClosing += (s, e) => host.Controls.Remove(pane);
        host.Show();
        // The general grid as it shows P2: its layer first, then its attributes (filling it goes
        // through the WPF dispatcher, which Mono lacks).
        var shown = new Core.Utl.CustomClass();
        shown.Add(new Core.Utl.CustomProperty("Layer", "Layer", "General", "wPressurizedMain", typeof(string)));
        shown.Add(new Core.Utl.CustomProperty("FacilityID", "FacilityID", "General", "P2", typeof(string)));
        // The hyperlink editor takes the shown asset from this grid: layer wPressurizedMain and ID
        // P2.
        Field<PropertyGrid>(pane, "propertyGridGeneral").SelectedObject = shown;

        AssetFormTests.Drive(Field<ToolStripItem>(pane, "mnuEditHyperlink").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmHyperlink>().SingleOrDefault();
            if (dialog == null) return false;
            ((BindingList<Hyperlink>)Find<DevExpress.XtraGrid.GridControl>(dialog, "gridControl1").DataSource).Add(new Hyperlink { Path = "http://localhost/p2.pdf", Description = "Drawing" });
            Find<DevExpress.XtraEditors.SimpleButton>(dialog, "btnSave").PerformClick();
            return true;
        });
        // The host is closed only after the dialog has saved.
        host.Close();

        // The link is expected under the pipe type and ID P2, which the shown layer and FacilityID
        // resolve to.
        var links = project.Service.GetHyperlinkInfo().GetAssetHyperLink(RiskProject.PipeType, "P2");
        Assert.Equal(new[] { "http://localhost/p2.pdf" }, links.Hyperlinks.Select(l => l.Path));
    }
}
