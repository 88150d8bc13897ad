/*
 * Fills the comparison form's report grid with the items of one element type that exist in the
 * current scenario's model but have no key match in the compared model. SetMissingDatasource takes
 * the current and compare lists from m_pCurrentModelInfo and m_pCompareModelInfo for the requested
 * type, keeps the current items that no compare item matches, and binds them to gridReport. It
 * then rebuilds gridViewReport's columns from the bound type, hides read-only columns past the
 * first three, and names the AssetId column after the current scenario. For rules it also sets up
 * a multi-line read-only statement column.
 */
using ArcGIS.Core.Geometry;
using DevExpress.Charts.Native;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using CyneTra.Core.Water;
using CyneTra.Editor;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Windows.Forms;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule
{
    public partial class frmScenarioComparison : Form
    {
        /// <summary>
        /// Only one direction is shown: current items absent from the compare model. Items found
        /// only in the compare model are not listed. For a type with no branch here, DataSource is
        /// left as it was and only the column setup below runs.
        /// </summary>
        private void SetMissingDatasource(WaterAlternativeType nType)
        {
            if (nType == WaterAlternativeType.Junction)
            {
                var lstCurrent = m_pCurrentModelInfo.Junctions;
                var lstCompare = m_pCompareModelInfo.Junctions;

                // Join yields the current item once per compare item with the same AssetId, so
                // duplicate compare keys repeat entries; only membership matters below. Example:
                // current A, B, C and compare B, D give matched B, so A and C are listed.
                var matched = lstCurrent.Join(
               lstCompare,
               table1 => table1.AssetId,
               table2 => table2.AssetId,
               (table1, table2) => table1);

                // matched is a deferred query, so each Contains call enumerates the join again.
                // Contains uses the element type's equality, which holds for the same objects the
                // join returned from lstCurrent.
                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                // The grid receives a materialized list, so the scenario lists are read once here.
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Demand)
            {
                // Demands come from a method call rather than a property, but are compared on
                // AssetId like the other asset types.
                var lstCurrent = m_pCurrentModelInfo.GetDemandList();
                var lstCompare = m_pCompareModelInfo.GetDemandList();

                var matched = lstCurrent.Join(
               lstCompare,
               table1 => table1.AssetId,
               table2 => table2.AssetId,
               (table1, table2) => table1);

                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Tank)
            {
                var lstCurrent = m_pCurrentModelInfo.Tanks;
                var lstCompare = m_pCompareModelInfo.Tanks;

                var matched = lstCurrent.Join(
               lstCompare,
               table1 => table1.AssetId,
               table2 => table2.AssetId,
               (table1, table2) => table1);

                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Reservoir)
            {
                var lstCurrent = m_pCurrentModelInfo.Reservoirs;
                var lstCompare = m_pCompareModelInfo.Reservoirs;

                var matched = lstCurrent.Join(
               lstCompare,
               table1 => table1.AssetId,
               table2 => table2.AssetId,
               (table1, table2) => table1);

                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Pump)
            {
                var lstCurrent = this.m_pCurrentModelInfo.Pumps;
                var lstCompare = this.m_pCompareModelInfo.Pumps;

                var matched = lstCurrent.Join(
               lstCompare,
               table1 => table1.AssetId,
               table2 => table2.AssetId,
               (table1, table2) => table1);

                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Valve)
            {
                var lstCurrent = this.m_pCurrentModelInfo.Valves;
                var lstCompare = this.m_pCompareModelInfo.Valves;

                var matched = lstCurrent.Join(
               lstCompare,
               table1 => table1.AssetId,
               table2 => table2.AssetId,
               (table1, table2) => table1);

                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Pipe)
            {
                var lstCurrent = m_pCurrentModelInfo.Pipes;
                var lstCompare = m_pCompareModelInfo.Pipes;

                var matched = lstCurrent.Join(
               lstCompare,
               table1 => table1.AssetId,
               table2 => table2.AssetId,
               (table1, table2) => table1);

                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Pattern)
            {
                var lstCurrent = m_pCurrentModelInfo.Patterns;
                var lstCompare = m_pCompareModelInfo.Patterns;

                // Patterns and curves are matched on ID instead of AssetId.
                var matched = lstCurrent.Join(
                lstCompare,
                table1 => table1.ID,
                table2 => table2.ID,
                (table1, table2) => table1);

                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Curve)
            {
                var lstCurrent = m_pCurrentModelInfo.Curves;
                var lstCompare = m_pCompareModelInfo.Curves;

                var matched = lstCurrent.Join(
                lstCompare,
                table1 => table1.ID,
                table2 => table2.ID,
                (table1, table2) => table1);

                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Control)
            {
                // Control rows are grouped into one ControlData per AssetId, so an asset with
                // several controls appears once and carries all of them. A null Controls list
                // leaves that side empty: an empty current side gives an empty grid, and an empty
                // compare side lists every current group.
                var lstCurrent = new List<ControlData>();
                if (m_pCurrentModelInfo.Controls != null)
                {
                    lstCurrent = m_pCurrentModelInfo.Controls.GroupBy(p => p.AssetId).Select(r => new ControlData
                    {
                        AssetId = r.Key,
                        Controls = r.ToList()
                    }).ToList();
                }
                var lstCompare = new List<ControlData>();
                if (m_pCompareModelInfo.Controls != null)
                {
                    lstCompare = m_pCompareModelInfo.Controls.GroupBy(p => p.AssetId).Select(r => new ControlData
                    {
                        AssetId = r.Key,
                        Controls = r.ToList()
                    }).ToList();
                }


                // Example: current controls on assets A, A, B and compare controls on B give
                // groups A (2 controls) and B (1). B matches, so one row for A holding both
                // controls is shown.
                var matched = lstCurrent.Join(
                lstCompare,
                table1 => table1.AssetId,
                table2 => table2.AssetId,
                (table1, table2) => table1);

                var unMatched = lstCurrent.Where(table1 => !matched.Contains(table1));
                gridReport.DataSource = unMatched.ToList();
            }
            else if (nType == WaterAlternativeType.Rule)
            {
                // Rules are not compared: the grid gets a single row whose Statements holds the
                // current model's RuleBasedControls, and the compare model is not read.
                var list = new List<RuleData>();
                list.Add(new RuleData()
                {
                    Statements = m_pCurrentModelInfo.RuleBasedControls
                });

                gridReport.DataSource = list;
            }

            // Columns are regenerated from the newly bound type, since each branch binds a
            // different element class.
            gridViewReport.RefreshData();
            gridViewReport.PopulateColumns();
            // With no columns the method returns here, so the caption, read-only setting and
            // style-handler removal below are skipped.
            if (gridViewReport.Columns == null || gridViewReport.Columns.Count < 1)
                return;

            // The first three columns stay visible even when read-only; from index 3 on, read-only
            // columns are hidden.
            for (int row = 3; row < gridViewReport.Columns.Count; row++)
            {
                if (gridViewReport.Columns[row].ReadOnly)
                {
                    gridViewReport.Columns[row].Visible = false;
                }
            }

            if (gridViewReport.Columns["AssetId"] != null)
            {
                // Example: with a current scenario named Base the caption reads "Base Asset ID".
                gridViewReport.Columns["AssetId"].Caption = m_pCurrentScenarioInfo.Name + " Asset ID";
            }

            if (nType == WaterAlternativeType.Rule)
            {
                // The memo editor is added to the grid's RepositoryItems before being assigned.
                // RowAutoHeight lets each row grow to show the full multi-line statement text.
                var statementEditor = new RepositoryItemMemoEdit();
                statementEditor.ReadOnly = true;
                statementEditor.AutoHeight = true;

                gridViewReport.GridControl.RepositoryItems.Add(statementEditor);

                gridViewReport.Columns["Statements"].ColumnEdit = statementEditor;
                gridViewReport.OptionsView.RowAutoHeight = true;

                gridViewReport.Columns["Statements"].Caption = "Current Scenario ("+ m_pCurrentScenarioInfo.Name + ")";
            }
            // The grid is made read-only for every type that reaches this point.
            gridViewReport.OptionsBehavior.ReadOnly = true;
            // Detaching gridViewReport_RowCellStyle keeps that handler from styling the
            // missing-item rows; removing a handler that is not attached has no effect.
            gridViewReport.RowCellStyle -= gridViewReport_RowCellStyle;
        }
    }
}
