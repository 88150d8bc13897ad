/*
 * Init must run before the form is shown. It reads the registry's custom unit info, picks the US
 * or SI set from the active model's flow unit, falls back to the defaults when that set is missing
 * or holds only nulls, and adds one grid row per non-null UnitItem, storing the item in the row's
 * Tag. Picking a unit in the Unit combo commits at once, so the row's UnitItem and its factor cell
 * change immediately. OK writes the edited info to the database and then replaces the registry's
 * unit infos, so the new factors are not applied if the save fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Chooses the units results are shown in, by category (demand, flow, volumes), for the unit
    /// system of the active model's flow unit. OK saves the choice with the project and puts the
    /// new conversion factors on the registry; m_bOK tells the caller to refresh the results.
    /// </summary>
    public partial class frmCustomUnitManager : Form
    {
        private CustomUnitInfo m_pUnitInfo;
        private bool m_bWater = true;
        private FlowUnit m_nFlowUnit;
        private SWMMFlowUnit m_nSWMMFlowUnit;
        public bool m_bOK = false;

        public frmCustomUnitManager()
        {
            InitializeComponent();
        }

        public bool Init()
        {
            m_bOK = false;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            m_bWater = pRegInfo.IsWater();

            m_pUnitInfo = AssetService.GetInstance().GetCustomUnitInfo();
            if (m_bWater)
            {
                m_nFlowUnit = ModelWrapper.GetFlowUnit();
                // Flow units numbered below LPS take the US set and the rest take SI. A null array
                // and an array whose entries are all null both count as empty, so either one gets
                // the water defaults.
                if (m_pUnitInfo == null || (((int)m_nFlowUnit < (int)FlowUnit.LPS ? m_pUnitInfo.USUnits : m_pUnitInfo.SIUnits)?.All(u => u == null) ?? true))
                {
                    m_pUnitInfo ??= new CustomUnitInfo();
                    m_pUnitInfo.SetWaterDefault(m_nFlowUnit);
                }
                m_pUnitInfo.SetFlowUnit(m_nFlowUnit);
            }
            else
            {
                m_nSWMMFlowUnit = ModelWrapper.GetSWMMFlowUnit();
                // This applies the same rule as the water branch, with CMS as the first SI value
                // of SWMMFlowUnit.
                if (m_pUnitInfo == null || (((int)m_nSWMMFlowUnit < (int)SWMMFlowUnit.CMS ? m_pUnitInfo.USUnits : m_pUnitInfo.SIUnits)?.All(u => u == null) ?? true))
                {
                    m_pUnitInfo ??= new CustomUnitInfo();
                    m_pUnitInfo.SetSWMMDefault(m_nSWMMFlowUnit);
                }
                m_pUnitInfo.SetFlowUnit(m_nSWMMFlowUnit);
            }

            gridUnits.Rows.Clear();
            foreach (UnitItem pItem in GetActiveItems())
            {
                // The Unit cell starts null and gets its value only after its Items are filled,
                // because a combo cell's value must match one of its items.
                int nRow = gridUnits.Rows.Add(pItem.Name, null, pItem.Factor);
                var pRow = gridUnits.Rows[nRow];
                pRow.Tag = pItem;
                var pCell = (DataGridViewComboBoxCell)pRow.Cells[colUnit.Index];
                pCell.Items.AddRange(GetUnitChoices(pItem).Select(c => (object)c.Value).ToArray());
                pCell.Value = pItem.UnitText;
            }
            return true;
        }

        private IEnumerable<UnitItem> GetActiveItems()
        {
            // This must match the US/SI test in Init so the rows come from the same array that was
            // defaulted.
            bool bUS = m_bWater ? (int)m_nFlowUnit < (int)FlowUnit.LPS : (int)m_nSWMMFlowUnit < (int)SWMMFlowUnit.CMS;
            return (bUS ? m_pUnitInfo.USUnits : m_pUnitInfo.SIUnits)?.Where(u => u != null) ?? Enumerable.Empty<UnitItem>();
        }

        /// <summary>The unit types a category can take, with the text UnitItem shows for each.</summary>
        internal static List<KeyValuePair<int, string>> GetUnitChoices(UnitItem pItem)
        {
            bool bFlow = pItem.IsWater
                ? pItem.UnitCat == (int)WaterUnitCat.Demand || pItem.UnitCat == (int)WaterUnitCat.Flow
                : pItem.UnitCat == (int)SWMMUnitCat.Flow;
            Type pType = !bFlow ? typeof(VolumeUnit) : pItem.IsWater ? typeof(FlowUnit) : typeof(SWMMFlowUnit);
            var pChoices = new List<KeyValuePair<int, string>>();
            // Distinct drops enum members that share a value. Each label comes from a probe
            // UnitItem's UnitText, so it matches the text written into the cell, and
            // CellValueChanged depends on that exact match to map the text back to a unit type.
            foreach (int nValue in Enum.GetValues(pType).Cast<object>().Select(v => Convert.ToInt32(v)).Distinct())
            {
                var pProbe = new UnitItem(pItem.UnitCat) { IsWater = pItem.IsWater, FlowUnit = pItem.FlowUnit, UnitType = nValue };
                pChoices.Add(new KeyValuePair<int, string>(nValue, pProbe.UnitText));
            }
            return pChoices;
        }

        private void gridUnits_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != colUnit.Index) return;
            var pRow = gridUnits.Rows[e.RowIndex];
            if (pRow.Tag is not UnitItem pItem) return;
            string sText = Convert.ToString(pRow.Cells[colUnit.Index].Value);
            var pChoice = GetUnitChoices(pItem).FirstOrDefault(c => c.Value == sText);
            // When nothing matches, FirstOrDefault returns a default pair whose Value is null.
            if (pChoice.Value == null) return;
            pItem.UnitType = pChoice.Key;
            pRow.Cells[colFactor.Index].Value = pItem.Factor;
        }

        private void gridUnits_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Committing on dirty makes CellValueChanged fire as soon as a choice is made, not
            // only when the cell loses focus.
            if (gridUnits.IsCurrentCellDirty) gridUnits.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // EndEdit pushes any pending edit into the row's UnitItem before the info is saved.
            gridUnits.EndEdit();
            if (!AssetService.GetInstance().SaveCustomUnitInfoToDB(m_pUnitInfo))
            {
                ServiceModule.ShowMsg("Could not save the custom units.", MessageCategory.Error);
                // On a failed save the form stays open and m_bOK stays false.
                return;
            }
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (m_bWater) pRegInfo.WaterUnitInfos = m_pUnitInfo.GetUnitInfos(m_nFlowUnit);
            else pRegInfo.SWMMUnitInfos = m_pUnitInfo.GetUnitInfos(m_nSWMMFlowUnit);
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
