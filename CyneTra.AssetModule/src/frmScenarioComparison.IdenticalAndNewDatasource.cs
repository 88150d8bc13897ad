/*
 * Fills the scenario comparison report grid when a node is picked in the comparison tree. The
 * selection handler reads a count, a category name and the parent node's name from the tree. It
 * clears the grid when the count is below one, and otherwise dispatches on the category to a
 * method that binds gridReport. The identical view binds the current model's own collection for
 * the element type. The new view binds elements of the compared model whose key has no match in
 * the current model. Both setters then rebuild the columns, hide read-only columns after the first
 * three, lock the view and detach the row cell style handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraEditors.Repository;
using DevExpress.Utils.Menu;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule;

public partial class frmScenarioComparison : Form
{
    #region tree view events
    /// <summary>
    /// Runs on every tree selection and routes it to one of the data source setters. Every early
    /// return leaves the grid as it was, except the count check, which empties it.
    /// </summary>
    private void tree_AfterSelect(object sender, TreeViewEventArgs e)
    {
        var pSN = tree.SelectedNode;
        if (pSN == null) return;

        var sText = pSN.Text;
        if (string.IsNullOrEmpty(sText)) return;
        // The count is read from the node text with the StringHandling token helpers around "("
        // and ")". Text that does not convert gives the default 0, so the node is treated as
        // having no rows.
        var nCnt = StringHandling.Str2Int(StringHandling.GetFirstToken((StringHandling.TrimFirstToken(sText, "(")), ")"), 0);
        if (nCnt < 1)
        {
            // Unbinding and then repopulating columns shows an empty grid instead of rows left
            // over from the previous selection.
            gridReport.DataSource = null;
            gridViewReport.RefreshData();
            gridViewReport.PopulateColumns();
            return;
        }

        var sCname = StringHandling.GetFirstToken(sText, "(");
        if (string.IsNullOrEmpty(sCname)) return;
        var sPname = "";
        // Only child nodes can get further. The parent's Name, not its Text, must parse as a
        // WaterAlternativeType, so top-level nodes and parents with other names return here.
        if (pSN.Parent != null)
        {
            sPname = pSN.Parent.Name;
        }
        if (string.IsNullOrEmpty(sPname)) return;
        WaterAlternativeType nType;
        if (!Enum.TryParse(sPname, out nType)) return;
        Cursor.Current = Cursors.WaitCursor;
        try
        {
            // The category is the first token before "-", matched exactly against the case labels.
            // Anything else falls to default and leaves the grid unchanged.
            var sType = StringHandling.GetFirstToken(sCname, "-");
            switch (sType)
            {
                case "Matched":
                    // Matched and Identical also receive the full category name, because for Run
                    // elements the options block is chosen from it.
                    SetMatchedDatasource(nType, sCname);
                    break;
                case "Identical":
                    SetIdenticalDatasource(nType, sCname);
                    break;
                case "Missing":
                    SetMissingDatasource(nType);
                    break;
                case "New":
                    SetNewDatasource(nType);
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            // Errors from any setter are reported as a message and not rethrown, so the cursor
            // reset below runs after both success and failure.
            ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
        }
        Cursor.Current = Cursors.Default;
    }
    #endregion
    #region menu list
    /// <summary>
    /// Shows the current model's elements of the given type as they are, with no comparison against
    /// the other model. sCompareType is read only for Run.
    /// </summary>
    private void SetIdenticalDatasource(WaterAlternativeType nType, string sCompareType = "")
    {
        if (nType == WaterAlternativeType.Junction)
        {
            // Each model collection is bound directly as the grid source. The grid's columns then
            // come from that element type.
            var aJunction = m_pCurrentModelInfo.Junctions;
            gridReport.DataSource = aJunction;
        }
        else if (nType == WaterAlternativeType.Demand)
        {
            var aDemand = m_pCurrentModelInfo.GetDemandList();
            gridReport.DataSource = aDemand;
        }
        else if (nType == WaterAlternativeType.Tank)
        {
            var aTank = m_pCurrentModelInfo.Tanks;
            gridReport.DataSource = aTank;
        }
        else if (nType == WaterAlternativeType.Reservoir)
        {
            var aReservoir = m_pCurrentModelInfo.Reservoirs;
            gridReport.DataSource = aReservoir;
        }
        else if (nType == WaterAlternativeType.Pump)
        {
            var aPump = m_pCurrentModelInfo.Pumps;
            gridReport.DataSource = aPump;
        }
        else if (nType == WaterAlternativeType.Valve)
        {
            var aValve = m_pCurrentModelInfo.Valves;
            gridReport.DataSource = aValve;
        }
        else if (nType == WaterAlternativeType.Pipe)
        {
            var aPipe = m_pCurrentModelInfo.Pipes;
            gridReport.DataSource = aPipe;
        }
        else if (nType == WaterAlternativeType.Pattern)
        {
            var aPattern = m_pCurrentModelInfo.Patterns;
            gridReport.DataSource = aPattern;
        }
        else if (nType == WaterAlternativeType.Curve)
        {
            var aCurve = m_pCurrentModelInfo.Curves;
            gridReport.DataSource = aCurve;
        }
        else if (nType == WaterAlternativeType.Control)
        {
            var aContorl = m_pCurrentModelInfo.Controls;
            gridReport.DataSource = aContorl;
        }
        else if (nType == WaterAlternativeType.Rule)
        {
            // Rule-based controls are shown as one row whose Statements value is the whole rule
            // text of the current model.
            var aRules = new List<RuleData>();
            aRules.Add(new RuleData() { Statements = m_pCurrentModelInfo.RuleBasedControls });
            gridReport.DataSource = aRules;
        }
        else if (nType == WaterAlternativeType.Run)
        {
            // For Run, the full compare type picks one options block. It is wrapped in a list of
            // zero or one element, so a null block gives an empty grid. A compare type not listed
            // here leaves the previous DataSource bound.
            if (sCompareType == "Identical - Hydraulic")
            {
                var aHydraulicOption = new List<OptionHydraulic>();
                if (m_pCurrentModelInfo.OptionHydraulic != null)
                    aHydraulicOption.Add(m_pCurrentModelInfo.OptionHydraulic);
                gridReport.DataSource = aHydraulicOption;
            }
            else if (sCompareType == "Identical - Quality")
            {
                var aQualityOption = new List<OptionQuality>();
                if (m_pCurrentModelInfo.OptionQuality != null)
                    aQualityOption.Add(m_pCurrentModelInfo.OptionQuality);
                gridReport.DataSource = aQualityOption;
            }
            else if (sCompareType == "Identical - Reaction")
            {
                var aReactionOption = new List<OptionReaction>();
                if (m_pCurrentModelInfo.OptionReaction != null)
                    aReactionOption.Add(m_pCurrentModelInfo.OptionReaction);
                gridReport.DataSource = aReactionOption;
            }
            else if (sCompareType == "Identical - Time")
            {
                var aTimeOption = new List<OptionTime>();
                if (m_pCurrentModelInfo.OptionTime != null)
                    aTimeOption.Add(m_pCurrentModelInfo.OptionTime);
                gridReport.DataSource = aTimeOption;
            }
            else if (sCompareType == "Identical - Energy")
            {
                var aEnergyOption = new List<OptionEnergy>();
                if (m_pCurrentModelInfo.OptionEnergy != null)
                    aEnergyOption.Add(m_pCurrentModelInfo.OptionEnergy);
                gridReport.DataSource = aEnergyOption;
            }
        }
        gridViewReport.RefreshData();
        // PopulateColumns must follow the new binding so the column set matches the newly bound
        // element type and not the previous one.
        gridViewReport.PopulateColumns();
        if (gridViewReport.Columns == null || gridViewReport.Columns.Count < 1) return;
        // Starting at index 3 keeps the first three columns visible whatever their ReadOnly flag.
        // For example, with six columns only indices 3, 4 and 5 are checked and possibly hidden.
        for (int i = 3; i < gridViewReport.Columns.Count; i++)
        {
            if (gridViewReport.Columns[i].ReadOnly)
            {
                gridViewReport.Columns[i].Visible = false;
            }
        }
        gridViewReport.OptionsBehavior.ReadOnly = true;
        // Removing the handler stops the row cell style handler from running for this view.
        // Removing a delegate that is not subscribed does nothing, so repeated calls are harmless.
        gridViewReport.RowCellStyle -= gridViewReport_RowCellStyle;
    }
    /// <summary>
    /// Lists elements that exist in the compared model but not in the current one. Nodes and links
    /// are keyed by AssetId, patterns and curves by ID, and controls by their asset. Run has no
    /// branch here, so selecting it keeps whatever source the grid already had.
    /// </summary>
    private void SetNewDatasource(WaterAlternativeType nType)
    {
        if (nType == WaterAlternativeType.Junction)
        {
            var aJunction1 = m_pCurrentModelInfo.Junctions;
            var aJunction2 = m_pCompareModelInfo.Junctions;

            // The join yields each compared-model element that has a key partner in the current
            // model. For example, current AssetIds {A, B} against compared {B, C} give the
            // compared B.
            var matched = from table1 in aJunction1
                          join table2 in aJunction2 on
            table1.AssetId equals table2.AssetId
                          select table2;
            // Contains compares against the joined compared-model objects with default equality.
            // With the example above, only C remains. Because matched is a deferred query, the
            // join is evaluated again for each element tested.
            var unmatched = from table2 in aJunction2
                            where !matched.Contains(table2)
                            select table2;
            // The query is evaluated into a list before binding, since the grid needs a list source.
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Demand)
        {
            var aDemand1 = m_pCurrentModelInfo.GetDemandList();
            var aDemand2 = m_pCompareModelInfo.GetDemandList();
            var matched = from table1 in aDemand1
                          join table2 in aDemand2 on
            table1.AssetId equals table2.AssetId
                          select table2;
            var unmatched = from table2 in aDemand2
                            where !matched.Contains(table2)
                            select table2;
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Tank)
        {
            var aTank1 = m_pCurrentModelInfo.Tanks;
            var aTank2 = m_pCompareModelInfo.Tanks;
            var matched = from table1 in aTank1
                          join table2 in aTank2 on
            table1.AssetId equals table2.AssetId
                          select table2;
            var unmatched = from table2 in aTank2
                            where !matched.Contains(table2)
                            select table2;
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Reservoir)
        {
            var aReservoir1 = m_pCurrentModelInfo.Reservoirs;
            var aReservoir2 = m_pCompareModelInfo.Reservoirs;

            var matched = from table1 in aReservoir1
                          join table2 in aReservoir2 on
            table1.AssetId equals table2.AssetId
                          select table2;
            var unmatched = from table2 in aReservoir2
                            where !matched.Contains(table2)
                            select table2;
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Pump)
        {
            var aPump1 = m_pCurrentModelInfo.Pumps;
            var aPump2 = m_pCompareModelInfo.Pumps;

            var matched = from table1 in aPump1
                          join table2 in aPump2 on
            table1.AssetId equals table2.AssetId
                          select table2;
            var unmatched = from table2 in aPump2
                            where !matched.Contains(table2)
                            select table2;
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Valve)
        {
            var aValve1 = m_pCurrentModelInfo.Valves;
            var aValve2 = m_pCompareModelInfo.Valves;
            var matched = from table1 in aValve1
                          join table2 in aValve2 on
            table1.AssetId equals table2.AssetId
                          select table2;
            var unmatched = from table2 in aValve2
                            where !matched.Contains(table2)
                            select table2;
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Pipe)
        {
            var aPipe1 = m_pCurrentModelInfo.Pipes;
            var aPipe2 = m_pCompareModelInfo.Pipes;

            var matched = from table1 in aPipe1
                          join table2 in aPipe2 on
            table1.AssetId equals table2.AssetId
                          select table2;
            var unmatched = from table2 in aPipe2
                            where !matched.Contains(table2)
                            select table2;
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Pattern)
        {
            var aPattern1 = m_pCurrentModelInfo.Patterns;
            var aPattern2 = m_pCompareModelInfo.Patterns;
            // Patterns and curves are matched on ID instead of AssetId.
            var matched = from table1 in aPattern1
                          join table2 in aPattern2 on
            table1.ID equals table2.ID
                          select table2;
            var unmatched = from table2 in aPattern2
                            where !matched.Contains(table2)
                            select table2;
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Curve)
        {
            var aCurve1 = m_pCurrentModelInfo.Curves;
            var aCurve2 = m_pCompareModelInfo.Curves;

            var matched = from table1 in aCurve1
                          join table2 in aCurve2 on
            table1.ID equals table2.ID
                          select table2;
            var unmatched = from table2 in aCurve2
                            where !matched.Contains(table2)
                            select table2;
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Control)
        {
            // Controls are grouped per AssetId into one ControlData row each. A null collection
            // gives an empty list, so a current model without controls makes every compared group
            // new.
            var aControl1 = new List<ControlData>();
            if (m_pCurrentModelInfo.Controls != null)
            {
                aControl1 = m_pCurrentModelInfo.Controls.GroupBy(p => p.AssetId).Select(r => new ControlData()
                {
                    AssetId = r.Key,
                    Controls = r.ToList()
                }).ToList();
            }
            var aControl2 = new List<ControlData>();
            if (m_pCompareModelInfo.Controls != null)
            {
                aControl2 = m_pCompareModelInfo.Controls.GroupBy(p => p.AssetId).Select(r => new ControlData()
                {
                    AssetId = r.Key,
                    Controls = r.ToList()
                }).ToList();
            }
            var matched = from table1 in aControl1
                          join table2 in aControl2 on
            table1.AssetId equals table2.AssetId
                          select table2;
            // aControl2 is materialized with ToList, so matched and unmatched test the same
            // ControlData instances. Regrouping on each enumeration would build fresh objects for
            // the comparison.
            var unmatched = from table2 in aControl2
                            where !matched.Contains(table2)
                            select table2;
            gridReport.DataSource = unmatched.ToList();
        }
        else if (nType == WaterAlternativeType.Rule)
        {
            // For rules, no set difference is computed. The compared model's whole rule text is
            // shown as a single row.
            var aRules = new List<RuleData>();
            aRules.Add(new RuleData() { Statements = m_pCompareModelInfo.RuleBasedControls });
            gridReport.DataSource = aRules;
        }
        gridViewReport.RefreshData();
        gridViewReport.PopulateColumns();
        if (gridViewReport.Columns == null || gridViewReport.Columns.Count < 1) return;
        for (int i = 3; i < gridViewReport.Columns.Count; i++)
        {
            if (gridViewReport.Columns[i].ReadOnly)
            {
                gridViewReport.Columns[i].Visible = false;
            }
        }
        // The AssetId column is labelled with the compared scenario's name, because the rows come
        // from that scenario.
        if (gridViewReport.Columns["AssetId"] != null)
        {
            gridViewReport.Columns["AssetId"].Caption = m_pCompareScenarioInfo.Name + " Asset ID";
        }
        if (nType == WaterAlternativeType.Rule)
        {
            // A read-only memo editor with auto row height lets multi-line rule text show in full.
            // Each call adds another editor to the grid's repository items.
            var wait = new RepositoryItemMemoEdit();
            wait.ReadOnly = true;
            wait.AutoHeight = true;
            gridViewReport.GridControl.RepositoryItems.Add(wait);
            gridViewReport.Columns["Statements"].ColumnEdit = wait;
            gridViewReport.OptionsView.RowAutoHeight = true;
            gridViewReport.Columns["Statements"].Caption = "Scenario " + m_pCompareScenarioInfo.Name;
        }
        // Locking the whole view makes the listing display-only, including columns that stayed
        // visible.
        gridViewReport.OptionsBehavior.ReadOnly = true;
        gridViewReport.RowCellStyle -= gridViewReport_RowCellStyle;
    }
    #endregion
}
