/*
 * Fills a report grid from the node picked in a comparison tree. The selection handler reads a
 * count and a category label from the node's text, and an element type from the parent node's
 * Name. It then sends the work to one of four setters: matched, identical, missing or new. The
 * "Identical" setter binds a collection from m_pCurrentModelInfo to gridReport and rebuilds the
 * columns of gridViewReport. All four setters share the grid, its view and the current model info,
 * so each new selection replaces what the last one showed.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmSWMMScenarioComparison : Form
    {
        /// <summary>
        /// Runs on each tree selection. It parses the node text for a count, a category label and a
        /// sub-label, and the parent's Name for the element type. It stops quietly at any step that
        /// yields nothing usable.
        /// </summary>
        private void tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var node = tree.SelectedNode;

            if (node is null)
                return;

            string sText = node.Text;

            if (string.IsNullOrEmpty(sText))
                return;

            // The count is parsed from the node text with a default of 0. Text that gives no
            // number therefore counts as zero and falls into the clearing branch below.
            var nCount = sText.TrimFirstToken("(").GetFirstToken(")").Str2Int(0);

            // An empty category clears the grid instead of keeping the previous selection's rows.
            // PopulateColumns after a null source drops the old columns too.
            if (nCount < 1)
            {
                gridReport.DataSource = null;
                gridViewReport.RefreshData();
                gridViewReport.PopulateColumns();
                return;
            }

            // sType keeps the full label before "(", including any sub-label such as "Identical -
            // General". The Run and Climate branches of SetIdenticalDatasource need that sub-label
            // to choose which option block to show.
            var sType = sText.GetFirstToken("(");

            if (string.IsNullOrEmpty(sType))
                return;

            string sParent = "";
            // Root nodes have no parent, so they end here. Only child nodes under a type-named
            // parent load data.
            if (node.Parent is not null)
            {
                sParent = node.Parent.Name;
            }
 
            if (string.IsNullOrEmpty(sParent))
                return;


            // The parent's Name, not its Text, must spell a SewerAlternativeType member.
            // Enum.TryParse is case-sensitive in this overload, so a Name of "junction" would not
            // match Junction.
            if (!Enum.TryParse(sParent, out CyneTra.Core.Info.SewerAlternativeType nType))
                return;


            // The wait cursor covers the data-source switch. A failure in any setter is shown as a
            // warning message rather than thrown, and the cursor is then put back.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Only the part before "-" chooses the setter, so "Identical - General" and
                // "Identical" both reach SetIdenticalDatasource. A label outside the four cases
                // leaves the grid as it was.
                var sActualType = sType.GetFirstToken("-");
                switch (sActualType)
                {
                    case "Matched":
                        SetMatchedDatasource(nType, sType);
                        break;
                    case "Identical":
                        SetIdenticalDatasource(nType, sType);
                        break;
                    // Missing and New take no sub-label. Matched and Identical get the full label.
                    case "Missing":
                        SetMissingDatasource(nType);
                        break;
                    case "New":
                        SetNewDatasource(nType);
                        break;
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning, null);
            }
            Cursor.Current = Cursors.Default;

        }
        /// <summary>
        /// Binds the whole collection of the chosen element type from the current model, with no
        /// filtering, then sets up the view. sCompareType is read only for Run and Climate, where
        /// it picks one option block. For every other type it is ignored.
        /// </summary>
        private void SetIdenticalDatasource(CyneTra.Core.Info.SewerAlternativeType nType, string sCompareType = "")
        {
            if (nType == CyneTra.Core.Info.SewerAlternativeType.Junction)
            {
                var pList = m_pCurrentModelInfo.Junctions;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Outfall)
            {
                var pList = m_pCurrentModelInfo.Outfalls;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Divider)
            {
                var pList = m_pCurrentModelInfo.Dividers;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Storage)
            {
                var pList = m_pCurrentModelInfo.Storages;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Pump)
            {
                var pList = m_pCurrentModelInfo.Pumps;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Orifice)
            {
                var pList = m_pCurrentModelInfo.Orifices;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Weir)
            {
                var pList = m_pCurrentModelInfo.Weirs;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Outlet)
            {
                var pList = m_pCurrentModelInfo.Outlets;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Conduit)
            {
                var pList = m_pCurrentModelInfo.Conduits;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Subcatchment)
            {
                var pList = m_pCurrentModelInfo.Subcatchments;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Raingage)
            {
                var pList = m_pCurrentModelInfo.Raingages;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.LID)
            {
                var pList = m_pCurrentModelInfo.LIDControls;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Aquifer)
            {
                var pList = m_pCurrentModelInfo.Aquifers;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.SnowPack)
            {
                var pList = m_pCurrentModelInfo.SnowPacks;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.UH)
            {
                var pList = m_pCurrentModelInfo.UHGroups;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Street)
            {
                var pList = m_pCurrentModelInfo.Streets;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Inlet)
            {
                var pList = m_pCurrentModelInfo.Inlets;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Pollutant)
            {
                var pList = m_pCurrentModelInfo.Pollutants;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Landuse)
            {
                var pList = m_pCurrentModelInfo.Landuses;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.TimeSeries)
            {
                var pList = m_pCurrentModelInfo.TimeSeries;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Pattern)
            {
                var pList = m_pCurrentModelInfo.Patterns;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Curve)
            {
                var pList = m_pCurrentModelInfo.Curves;
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Rule)
            {
                // Rule-based controls are a single value, not a list. They are wrapped in one
                // RuleData row so the grid can show them as one record.
                var pList = new List<RuleData>();
                pList.Add(new RuleData() { Statements = m_pCurrentModelInfo.RuleBasedControls });
                gridReport.DataSource = pList;
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Run)
            {
                // These labels are compared exactly, so the node text must carry the same spelling
                // and spacing. If no label matches, DataSource is not reassigned and the grid
                // keeps whatever was bound before.
                if (sCompareType == "Identical - General")
                {
                    var pList = new List<OptionGeneral>();
                    // Each option block becomes a one-row list. If the block is null, the list
                    // stays empty and the grid shows no rows rather than a null source.
                    if (m_pCurrentModelInfo.OptionSimulation.OptionGeneral is not null) pList.Add(m_pCurrentModelInfo.OptionSimulation.OptionGeneral);
                    gridReport.DataSource = pList;
                }
                else if (sCompareType == "Identical - Dates")
                {
                    var pList = new List<OptionDates>();
                    if (m_pCurrentModelInfo.OptionSimulation.OptionDates is not null) pList.Add(m_pCurrentModelInfo.OptionSimulation.OptionDates);
                    gridReport.DataSource = pList;
                }
                else if (sCompareType == "Identical - Time Steps")
                {
                    var pList = new List<OptionTimeSteps>();
                    if (m_pCurrentModelInfo.OptionSimulation.OptionTimeSteps is not null) pList.Add(m_pCurrentModelInfo.OptionSimulation.OptionTimeSteps);
                    gridReport.DataSource = pList;
                }
                else if (sCompareType == "Identical - Dynamic Wave")
                {
                    var pList = new List<OptionDynamicWave>();
                    if (m_pCurrentModelInfo.OptionSimulation.OptionDynamicWave is not null) pList.Add(m_pCurrentModelInfo.OptionSimulation.OptionDynamicWave);
                    gridReport.DataSource = pList;
                }
                else if (sCompareType == "Identical - Implicit")
                {
                    var pList = new List<OptionImplicit>();
                    if (m_pCurrentModelInfo.OptionSimulation.OptionImplicit is not null) pList.Add(m_pCurrentModelInfo.OptionSimulation.OptionImplicit);
                    gridReport.DataSource = pList;
                }
            }
            else if (nType == CyneTra.Core.Info.SewerAlternativeType.Climate)
            {
                // Climate works like Run: the sub-label picks one of three climatology blocks,
                // each shown as a list of zero or one row.
                if (sCompareType == "Identical - Evaporation")
                {
                    var pList = new List<Evaporation>();
                    if (m_pCurrentModelInfo.Climatology.Evaporation is not null) pList.Add(m_pCurrentModelInfo.Climatology.Evaporation);
                    gridReport.DataSource = pList;
                }
                else if (sCompareType == "Identical - Temperature")
                {
                    var pList = new List<Temperature>();
                    if (m_pCurrentModelInfo.Climatology.Temperature is not null) pList.Add(m_pCurrentModelInfo.Climatology.Temperature);
                    gridReport.DataSource = pList;
                }
                else if (sCompareType == "Identical - Adjustment")
                {
                    var pList = new List<Adjustment>();
                    if (m_pCurrentModelInfo.Climatology.Adjustment is not null) pList.Add(m_pCurrentModelInfo.Climatology.Adjustment);
                    gridReport.DataSource = pList;
                }
            }

            // Columns are rebuilt from the newly bound type, because each element type has
            // different properties. Without this step, the previous type's columns would stay on
            // screen.
            gridViewReport.RefreshData();
            gridViewReport.PopulateColumns();
            // With no columns, for example when the bound list type exposes no properties, the
            // view settings below are skipped. The view then stays in its earlier read-only and
            // style state.
            if (gridViewReport.Columns is null || gridViewReport.Columns.Count < 1)
                return;

            // The first three columns always stay visible. From index 3 on, any column marked
            // read-only is hidden. With 10 columns, indices 3 through 9 are checked.
            for (int m = 3; m < gridViewReport.Columns.Count; m++)
            {
                if (gridViewReport.Columns[m].ReadOnly)
                {
                    gridViewReport.Columns[m].Visible = false;
                }
            }
            // The whole view becomes read-only, so nothing can be edited in this report.
            gridViewReport.OptionsBehavior.ReadOnly = true;

            // Detaching the row-style handler stops the custom cell colouring for this report. If
            // the handler was never attached, removing it does nothing.
            gridViewReport.RowCellStyle -= gridViewReport_RowCellStyle;

        }
    
    }

}
