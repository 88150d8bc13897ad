/*
 * Exercises saved queries on the risk project's pipe layer through three routes: the semantic
 * interface an agent drives, the New Query dialog opened from the Data Explorer tree, and a new
 * query made on a nested query. Private controls and fields are reached by name through Field and
 * reflection. Results are checked either by reading the map selection on "wPressurizedMain" or by
 * reading back the saved query info. Each test opens its own RiskProject and disposes it when it
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Saved queries on the registered pipe layer of the risk project (P1 100 mm, P2 300 mm, P3 600 mm).</summary>
[Collection("Risk")]
public sealed class SavedQuerySourceTests
{
    private static T Field<T>(object owner, string name) => ImportEditFormTests.Field<T>(owner, name);

    /// <summary>
    /// Runs on the ArcGIS queued task and blocks on Result until it finishes. It returns the
    /// FacilityID of every selected feature on "wPressurizedMain", sorted so that comparisons don't
    /// depend on cursor order. It returns an empty array when nothing is selected.
    /// </summary>
    private static string[] SelectedPipes() => QueuedTask.Run(() =>
    {
        var layer = (FeatureLayer)MapView.Active.Map.GetLayersAsFlattenedList().Single(l => l.Name == "wPressurizedMain");
        var ids = new List<string>();
        using var cursor = layer.GetSelection().Search();
        while (cursor.MoveNext()) ids.Add((string)cursor.Current["FacilityID"]);
        return ids.OrderBy(i => i).ToArray();
    }).Result;

    [Fact]
    public void AConditionTheAgentSetsOnTheValueKeepsItsValue()
    {
        using var project = new RiskProject();
        ISavedQuerySemantic semantic = null;
        Task<bool> open = null;
        Task set = null;
        SavedQueryConditionValue condition = null;

        // The first step acts only once the open callback has handed over the semantic object. It
        // then sets a Diameter > 200 condition, given as JSON.
        AssetFormTests.Drive(() => open = SavedQueryDialogLauncher.OpenFromMcpAsync(new SavedQueryDialogOpenOptions(), "t1", s => semantic = s), forms =>
        {
            if (semantic == null) return false;
            set = semantic.SetSavedQuerySemanticValueAsync("condition", "{\"field\":\"Diameter\",\"operator\":\"Greater\",\"rightOperandType\":\"Value\",\"value\":\"200\"}");
            return true;
        }, forms =>
        {
            // The state is read only after the set task has finished, so the condition is already
            // applied. Cancel then closes the dialog without saving.
            if (!set.IsCompleted) return false;
            condition = semantic.ReadSavedQuerySemanticState().Conditions.Single();
            semantic.InvokeSavedQuerySemanticCommandAsync("cancel");
            return true;
        });

        // A null Exception means the set task didn't fault, so the agent's JSON was accepted.
        Assert.Null(set.Exception);
        Assert.Equal(("Diameter", "Greater", "Value", "200"), (condition.Field, condition.Operator, condition.RightOperandType, condition.Value));
    }

    [Fact]
    public void AQueryMadeWithNewInTheDataExplorerSelectsTheMainsItNamesAndItsNotTheOthers()
    {
        using var project = new RiskProject();
        DocWinData pane = DocWinData.Instance;
        pane.RefreshSavedSelectionsAndQueries();
        var tree = Field<TreeView>(pane, "treeViewSelection");
        var selected = new List<string[]>();
        // The two criteria are complements. The first should select P2 (300 mm) and P3 (600 mm),
        // and the second only P1 (100 mm).
        foreach (string criteria in new[] { "[Diameter] > 200", "Not [Diameter] > 200" })
        {
            // Selecting the SavedQuery root before New makes the new query a top-level query.
            tree.SelectedNode = tree.Nodes["SavedQuery"];
            AssetFormTests.Drive(Field<ToolStripItem>(pane, "mnuNewQuery").PerformClick, forms =>
            {
                var dialog = forms.OfType<frmCreateQuery>().SingleOrDefault(f => f.Visible);
                if (dialog == null) return false;
                // The form opens with the layer's fields.
                Assert.Contains("Diameter", dialog.ReadSavedQuerySemanticState().AvailableFields);
                Field<DevExpress.XtraEditors.FilterControl>(Field<QueryEditorControl>(dialog, "queryEditor"), "filterAdvancedQuery").FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse(criteria);
                Field<DevExpress.XtraEditors.SimpleButton>(dialog, "btnOK").PerformClick();
                return true;
            }, forms => !forms.OfType<frmCreateQuery>().Any());

            // The last query info returned is taken as the one the dialog just saved.
            QueryInfo query = project.Service.GetQueryInfos().Last();
            Assert.Equal(DataSourceType.Attribute, query.DataSourceType);
            // Double-clicked in the Data Explorer.
            using (UiThread.Own())
            {
                typeof(DocWinData).GetMethod("treeViewSelection_NodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)!
                    .Invoke(pane, new object[] { null, new TreeNodeMouseClickEventArgs(tree.Nodes["SavedQuery"].Nodes[query.Name], MouseButtons.Left, 2, 0, 0) });
                // Polls up to 500 times at 10 ms, about 5 s, while pumping messages. It stops once
                // the selection is non-empty and, on the second pass, differs from the first
                // pass's result. Without the second condition, the second read could still see the
                // previous query's selection.
                for (int i = 0; i < 500 && (SelectedPipes().Length == 0 || selected.Count > 0 && SelectedPipes().SequenceEqual(selected[0])); i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(10); }
            }
            selected.Add(SelectedPipes());
        }

        Assert.Equal(new[] { "P2", "P3" }, selected[0]);
        Assert.Equal(new[] { "P1" }, selected[1]);
    }

    /// <summary>New on the query "Big", kept under the query "Mains", opens a new query under "Big".</summary>
    [Fact]
    public void NewOnAQueryNestedInAnotherOpensANewQueryUnderIt()
    {
        using var project = new RiskProject();
        // Saves "Mains" and, under it, "Big" with Parent "Mains", so the tree shows Big nested in
        // Mains.
        Assert.True(project.Service.SaveQueryInfoToDB(new List<QueryInfo> { new QueryInfo(RiskProject.PipeType) { Name = "Mains" }, new QueryInfo(RiskProject.PipeType) { Name = "Big", Parent = "Mains" } }));
        DocWinData pane = DocWinData.Instance;
        pane.RefreshSavedSelectionsAndQueries();
        var tree = Field<TreeView>(pane, "treeViewSelection");
        tree.SelectedNode = tree.Nodes["SavedQuery"].Nodes["Mains"].Nodes["Big"];
        string parent = null;

        AssetFormTests.Drive(Field<ToolStripItem>(pane, "mnuNewQuery").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmCreateQuery>().SingleOrDefault(f => f.Visible);
            if (dialog == null) return false;
            // The Parent of the dialog's private query info is read before Cancel discards the
            // dialog.
            parent = Field<QueryInfo>(dialog, "m_pQueryInfo").Parent;
            Field<DevExpress.XtraEditors.SimpleButton>(dialog, "btnCancel").PerformClick();
            return true;
        }, forms => !forms.OfType<frmCreateQuery>().Any());

        Assert.Equal("Big", parent);
    }
}
