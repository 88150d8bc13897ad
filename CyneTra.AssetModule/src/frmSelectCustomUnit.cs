/*
 * Shows the units available for one UnitItem, as rows of name and conversion factor, and writes
 * the chosen row back to it. Init stores the item, sets up the columns and fills the rows,
 * selecting the row that matches its current UnitType. OK, or activating a row, saves the selected
 * row's index into UnitType and sets m_bOK before closing. Cancel closes without changing either,
 * so the caller checks m_bOK after the dialog closes.
 */
#nullable disable
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Select a custom unit
    /// </summary>
    public partial class frmSelectCustomUnit : Form
    {
        /// <summary>
        /// The item being edited; SaveData writes the choice directly into it.
        /// </summary>
        UnitItem m_pDataInfo = null;
        /// <summary>
        /// Becomes true only after a selection was saved.
        /// </summary>
        public bool m_bOK = false;
        public frmSelectCustomUnit()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Initialize UI
        /// </summary>
        public bool Init(UnitItem pDataInfo)
        {
            m_pDataInfo = pDataInfo;
            if (!InitControl())
                return false;

            return ReadData();
        }
        private bool InitControl()
        {
            listView1.Columns.Clear();
            listView1.Columns.Add("Unit");
            listView1.Columns.Add("Conversion Factor");
            // The columns take 40% and 50% of the list width: at 325 pixels that is 130 and 162.
            listView1.Columns[0].Width = listView1.Width * 4 / 10;
            listView1.Columns[1].Width = listView1.Width * 5 / 10;
            listView1.MultiSelect = false;
            listView1.FullRowSelect = true;
            listView1.ItemActivate += ListView1_ItemActivate;

            Text = "Select a unit for " + m_pDataInfo.Name;
            return true;
        }

        private void ListView1_ItemActivate(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                this.Close();
            }
        }

        /// <summary>
        /// Read data
        /// </summary>
        private bool ReadData()
        {
            AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if(pRegInfo == null)
                return false;

            // The units offered depend on whether the registration is for water or not.
            List<(string, double)> list = m_pDataInfo.GetUnitTypes(pRegInfo.IsWater());
            if(list == null)
                return false;

            foreach (var item in list)
            {
                var value = item;
                var listItem = listView1.Items.Add(value.Item1);
                listItem.SubItems.Add(value.Item2.ToString());

            }

            // UnitType is a row index, so it is selected only when in range; -1 or an index past
            // the last row leaves nothing selected.
            if (m_pDataInfo.UnitType >= 0 && listView1.Items.Count > m_pDataInfo.UnitType)
                listView1.Items[m_pDataInfo.UnitType].Selected = true;
            
            return true;
        }
        /// <summary>
        /// Save input values
        /// </summary>
        private bool SaveData()
        {
            if (listView1.SelectedIndices.Count > 0)
            {
                int index = listView1.SelectedIndices[0];
                // The row index is stored as is, so it matches the order of the list returned by
                // GetUnitTypes.
                m_pDataInfo.UnitType = index;               

                return true;
            }
            else
            {
                // With nothing selected, the dialog stays open and m_bOK stays false.
                MessageBox.Show("Please select a unit.");
                return false;
            }
        }
        private void frmConduitCapacity_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                this.Close();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
