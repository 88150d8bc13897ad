/*
 * Builds a report of the elements in the current scenario's model that have no counterpart, by
 * AssetId, in the comparison model, and binds it to the report grid. For rule-based controls there
 * is no per-element matching; the current model's rule text is shown as a single row instead.
 * After binding, the grid view's columns are regenerated and adjusted: some read-only columns are
 * hidden, the AssetId caption names the current scenario, a multi-line read-only editor is used
 * for rule text, and the view is made read-only.
 */
using DevExpress.XtraCharts;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using CyneTra.AssetModule.SWMM;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using TelraTec.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmSWMMScenarioComparison : Form
    {

        #region private  
        /// <summary>
        /// Chooses the element lists for nType from m_pCurrentModelInfo and m_pCompareModelInfo, so
        /// both must be loaded before this is called. If nType matches none of the branches,
        /// gridReport keeps its previous data source and only the column setup below runs again.
        /// </summary>
        private void SetMissingDatasource(SewerAlternativeType nType)
        {
            if (nType == SewerAlternativeType.Junction)
            {
                // The same three steps repeat in every element-type branch below; only the list
                // type and the model property change.
                List<Core.SWMM.Junction> table1Data = m_pCurrentModelInfo.Junctions;
                List<Core.SWMM.Junction> table2Data = m_pCompareModelInfo.Junctions;
                // The inner join keeps each current-model element once for every comparison
                // element with an equal AssetId. For example, current ids {A, B, C} and comparison
                // ids {B, D} give the single match B.
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                // Any element that appears in the join result is dropped, so a duplicate AssetId
                // in the comparison list still counts as a single match. For the ids above this
                // leaves A and C.
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                // Both queries are deferred: they run when the grid enumerates its data source,
                // using the lists as they are at that moment. Each Contains call walks matchedRows
                // again.
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Outfall)
            {
                List<Core.SWMM.Outfall> table1Data = m_pCurrentModelInfo.Outfalls;
                List<Core.SWMM.Outfall> table2Data = m_pCompareModelInfo.Outfalls;
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Divider)
            {
                List<Core.SWMM.Divider> table1Data = m_pCurrentModelInfo.Dividers;
                List<Core.SWMM.Divider> table2Data = m_pCompareModelInfo.Dividers;
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Storage)
            {
                List<Core.SWMM.Storage> table1Data = m_pCurrentModelInfo.Storages;
                List<Core.SWMM.Storage> table2Data = m_pCompareModelInfo.Storages;
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Pump)
            {
                List<Core.SWMM.Pump> table1Data = m_pCurrentModelInfo.Pumps;
                List<Core.SWMM.Pump> table2Data = m_pCompareModelInfo.Pumps;
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Orifice)
            {
                List<Core.SWMM.Orifice> table1Data = m_pCurrentModelInfo.Orifices;
                List<Core.SWMM.Orifice> table2Data = m_pCompareModelInfo.Orifices;
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Weir)
            {
                List<Core.SWMM.Weir> table1Data = m_pCurrentModelInfo.Weirs;
                List<Core.SWMM.Weir> table2Data = m_pCompareModelInfo.Weirs;
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Conduit)
            {
                List<Core.SWMM.Conduit> table1Data = m_pCurrentModelInfo.Conduits;
                List<Core.SWMM.Conduit> table2Data = m_pCompareModelInfo.Conduits;
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Pattern)
            {
                List<Editor.SWMM.Pattern> table1Data = m_pCurrentModelInfo.Patterns;
                List<Editor.SWMM.Pattern> table2Data = m_pCompareModelInfo.Patterns;
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Curve)
            {
                List<Editor.SWMM.Curve> table1Data = m_pCurrentModelInfo.Curves;
                List<Editor.SWMM.Curve> table2Data = m_pCompareModelInfo.Curves;
                var matchedRows = table1Data.Join(table2Data, table1 => table1.AssetId, table2 => table2.AssetId, (table1, table2) => table1);
                var missingRows = table1Data.Where(table1 => !matchedRows.Contains(table1));
                gridReport.DataSource = missingRows;
            }
            else if (nType == SewerAlternativeType.Rule)
            {
                // A rule has no AssetId to match on, so the report is one RuleData row holding
                // only the current model's rule-based controls.
                List<RuleData> rows = new();
                rows.Add(new RuleData() { Statements = m_pCurrentModelInfo.RuleBasedControls });
                gridReport.DataSource = rows;
            }
            // RefreshData reloads the rows from the new source. PopulateColumns then rebuilds the
            // columns from that source's properties, discarding captions and editors set by an
            // earlier call.
            gridViewReport.RefreshData();
            gridViewReport.PopulateColumns();
            // With no columns there is nothing to adjust, and the read-only setting and the
            // handler removal at the end are skipped as well.
            if (gridViewReport.Columns == null || gridViewReport.Columns.Count < 1)
                return;

            // The first three columns are never hidden, even when read-only. From the fourth
            // column on, any read-only column is hidden.
            for (int nRowIndex = 3; nRowIndex < gridViewReport.Columns.Count; nRowIndex++)
            {
                if (gridViewReport.Columns[nRowIndex].ReadOnly)
                {
                    gridViewReport.Columns[nRowIndex].Visible = false;
                }
            }

            // The column is looked up by name and is null when the bound type has no AssetId
            // property, as with the rule row.
            if (gridViewReport.Columns["AssetId"] is not null)
            {
                gridViewReport.Columns["AssetId"].Caption = m_pCurrentScenarioInfo.Name + " Asset ID";
            }

            if (nType == SewerAlternativeType.Rule)
            {
                // The memo editor shows multi-line rule text without allowing edits. It is added
                // to the grid's repository before it is assigned to the column.
                var pMemoEdit = new RepositoryItemMemoEdit();
                pMemoEdit.ReadOnly = true;
                pMemoEdit.AutoHeight = true;
                gridViewReport.GridControl.RepositoryItems.Add(pMemoEdit);

                gridViewReport.Columns["Statements"].ColumnEdit = pMemoEdit;
                // Rows grow to fit the memo text, so long rule lists are not cut off at a single
                // line.
                gridViewReport.OptionsView.RowAutoHeight = true;
                // Relies on PopulateColumns having created a column named after the Statements
                // property of RuleData.
                gridViewReport.Columns["Statements"].Caption = "Current Scenario (" +m_pCurrentScenarioInfo.Name + ")";
            }

            // Set here, after the columns are configured, so the whole report is view-only
            // whatever element type was chosen.
            gridViewReport.OptionsBehavior.ReadOnly = true;
            // Detaches gridViewReport_RowCellStyle so that its cell styling is not applied while
            // this report is shown.
            gridViewReport.RowCellStyle -= new RowCellStyleEventHandler(gridViewReport_RowCellStyle);
        }
        #endregion

    }
}
