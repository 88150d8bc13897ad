using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;

using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraPrinting;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Repository;
using DevExpress.XtraReports.UI;

using CyneTra;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmSWMMScenarioComparison : Form
    {
        /// <summary>
        /// Shows the elements of the compared scenario whose AssetId has no match in the current
        /// scenario, one element type per call. If nType matches no branch, the previous DataSource
        /// stays bound, but the grid is still refreshed and its columns rebuilt below.
        /// </summary>
        private void SetNewDatasource(SewerAlternativeType nType)
        {
            if(nType == SewerAlternativeType.Junction)
            {
                // The direct cast to List<Junction> throws InvalidCastException if the collection
                // is another kind of IList. The same holds for every branch below.
                List<Junction> pCurrentinfo = this.m_pCurrentModelInfo.Junctions;
                List<Junction> pCompareInfo = this.m_pCompareModelInfo.Junctions;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Junction> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                // matched is deferred, so each Contains call here runs the join again over both
                // lists. Contains uses the element's default equality. This works because the join
                // yields the compare-side objects themselves. Compare elements with a null AssetId
                // never join, so they always count as additional.
                IEnumerable<Junction> additionalJunctions = pCompareInfo.Where(table2 => !matched.Contains(table2));
                // The grid receives a lazy query, not a list. Its rows reflect whatever the two
                // lists hold when the grid enumerates it.
                gridReport.DataSource = additionalJunctions;
            } else if (nType == SewerAlternativeType.Outfall)
            {
                List<Outfall> pCurrentinfo = this.m_pCurrentModelInfo.Outfalls;
                List<Outfall> pCompareInfo = this.m_pCompareModelInfo.Outfalls;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Outfall> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                // As with junctions, an outfall whose AssetId appears several times in the current
                // model still drops out. Extra join hits only repeat the same element, which
                // Contains ignores.
                IEnumerable<Outfall> additionalOutfalls = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalOutfalls;
            }
            else if (nType == SewerAlternativeType.Divider)
            {
                List<Divider> pCurrentinfo = this.m_pCurrentModelInfo.Dividers;
                List<Divider> pCompareInfo = this.m_pCompareModelInfo.Dividers;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Divider> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<Divider> additionalDividers = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalDividers;
            }
            else if (nType == SewerAlternativeType.Storage)
            {
                List<Storage> pCurrentinfo = this.m_pCurrentModelInfo.Storages;
                List<Storage> pCompareInfo = this.m_pCompareModelInfo.Storages;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Storage> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<Storage> additionalStorages = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalStorages;
            }
            else if (nType == SewerAlternativeType.Pump)
            {
                List<Pump> pCurrentinfo = this.m_pCurrentModelInfo.Pumps;
                List<Pump> pCompareInfo = this.m_pCompareModelInfo.Pumps;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Pump> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<Pump> additionalPumps = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalPumps;
            }
            else if (nType == SewerAlternativeType.Orifice)
            {
                List<Orifice> pCurrentinfo = this.m_pCurrentModelInfo.Orifices;
                List<Orifice> pCompareInfo = this.m_pCompareModelInfo.Orifices;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Orifice> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<Orifice> additionalOrifices = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalOrifices;
            }
            else if (nType == SewerAlternativeType.Weir)
            {
                List<Weir> pCurrentinfo = this.m_pCurrentModelInfo.Weirs;
                List<Weir> pCompareInfo = this.m_pCompareModelInfo.Weirs;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Weir> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<Weir> additionalWeirs = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalWeirs;
            }
            else if (nType == SewerAlternativeType.Outlet)
            {
                List<Outlet> pCurrentinfo = this.m_pCurrentModelInfo.Outlets;
                List<Outlet> pCompareInfo = this.m_pCompareModelInfo.Outlets;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Outlet> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<Outlet> additionalOutlets = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalOutlets;
            }
            else if (nType == SewerAlternativeType.Conduit)
            {
                List<Conduit> pCurrentinfo = this.m_pCurrentModelInfo.Conduits;
                List<Conduit> pCompareInfo = this.m_pCompareModelInfo.Conduits;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Conduit> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<Conduit> additionalConduits = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalConduits;
            }
            else if (nType == SewerAlternativeType.Subcatchment)
            {
                List<Subcatchment> pCurrentinfo = this.m_pCurrentModelInfo.Subcatchments;
                List<Subcatchment> pCompareInfo = this.m_pCompareModelInfo.Subcatchments;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Subcatchment> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<Subcatchment> additionalSubcatchments = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalSubcatchments;
            }
            else if (nType == SewerAlternativeType.Raingage)
            {
                List<Raingage> pCurrentinfo = this.m_pCurrentModelInfo.Raingages;
                List<Raingage> pCompareInfo = this.m_pCompareModelInfo.Raingages;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<Raingage> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<Raingage> additionalRaingages = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalRaingages;
            }
            else if (nType == SewerAlternativeType.Pattern)
            {
                List<CyneTra.Editor.SWMM.Pattern> pCurrentinfo = this.m_pCurrentModelInfo.Patterns;
                List<CyneTra.Editor.SWMM.Pattern> pCompareInfo = this.m_pCompareModelInfo.Patterns;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<CyneTra.Editor.SWMM.Pattern> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<CyneTra.Editor.SWMM.Pattern> additionalPatterns = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalPatterns;
            }
            else if (nType == SewerAlternativeType.Curve)
            {
                List<CyneTra.Editor.SWMM.Curve> pCurrentinfo = this.m_pCurrentModelInfo.Curves;
                List<CyneTra.Editor.SWMM.Curve> pCompareInfo = this.m_pCompareModelInfo.Curves;
                // Use join to find table rows with matching assetIDs  
                IEnumerable<CyneTra.Editor.SWMM.Curve> matched = pCurrentinfo.Join(pCompareInfo,
                    table1 => table1.AssetId, //defines what we are joining on in each table  
                    table2 => table2.AssetId,
                    (table1, table2) => table2);//defines what we are returning, in this case all of table2  

                IEnumerable<CyneTra.Editor.SWMM.Curve> additionalCurves = pCompareInfo.Where(table2 => !matched.Contains(table2));
                gridReport.DataSource = additionalCurves;
            }
            else if(nType == SewerAlternativeType.Rule)
            {
                // Rule-based controls are one block of text, not elements with AssetIds. The whole
                // compared text is wrapped in a single row, so the grid shows exactly one cell.
                List<RuleData> table2 = new List<RuleData>();
                RuleData oRuleData = new RuleData();
                oRuleData.Statements = m_pCompareModelInfo.RuleBasedControls;
                table2.Add(oRuleData);

                gridReport.DataSource = table2;
            }
            // PopulateColumns rebuilds the columns from the new DataSource. The visibility,
            // caption and editor settings below must come after it, or the rebuild discards them.
            this.gridViewReport.RefreshData();
            this.gridViewReport.PopulateColumns();
            // The guard skips column setup when the bound source produced no columns.
            if (this.gridViewReport.Columns != null && this.gridViewReport.Columns.Count >= 1)
            {
                // The scan starts at index 3, so the first three columns stay visible even when
                // read-only. For example, with 8 columns only indices 3 to 7 can be hidden.
                for(int i = 3;i<this.gridViewReport.Columns.Count;i++)
                {
                    if(this.gridViewReport.Columns[i].ReadOnly)
                    {
                        this.gridViewReport.Columns[i].Visible = false;
                    }
                    
                }
                // Rule data has no AssetId column, so the lookup returns null there and the
                // caption is left alone.
                if(this.gridViewReport.Columns["AssetId"] != null)
                {
                    // The caption names the compared scenario, because every row comes from that
                    // model, not the current one.
                    this.gridViewReport.Columns["AssetId"].Caption = this.m_pCompareScenarioInfo.Name + " Asset ID";
                }
                if(nType == SewerAlternativeType.Rule)
                {
                    // A memo editor lets the multi-line rule text show in full. ReadOnly stops the
                    // text from being edited through the grid.
                    DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repository = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
                    repository.ReadOnly = true;
                    repository.AutoHeight = true;
                    // The editor must be registered with the grid control's repository before a
                    // column can use it as ColumnEdit.
                    this.gridViewReport.GridControl.RepositoryItems.Add(repository);
                    this.gridViewReport.Columns["Statements"].ColumnEdit = repository;
                    // RowAutoHeight must be on for AutoHeight on the memo editor to grow the
                    // single rule row to fit its text.
                    this.gridViewReport.OptionsView.RowAutoHeight = true;
                    this.gridViewReport.Columns["Statements"].Caption = "Scenario " + this.m_pCompareScenarioInfo.Name;
                }
                // The whole view is made read-only for every element type, since the rows show the
                // compared model's data.
                this.gridViewReport.OptionsBehavior.ReadOnly = true;
                // Detaching the handler is harmless if it was never attached. After this, rows are
                // drawn without the custom cell styling.
                this.gridViewReport.RowCellStyle -= gridViewReport_RowCellStyle;
            }
        }
    }
}
