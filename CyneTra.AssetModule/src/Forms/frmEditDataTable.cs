/*
 * Builds a DataTable from an information table, binds it to the grid and, on Save, copies every
 * row back into ElmInfos before asking the asset service to store the information tables. The
 * table has a read-only ID column first, then one column per distinct named field, typed by that
 * field. Init must succeed before Save, because Save uses the table, information table and rows
 * that Init sets.
 */
#nullable disable
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Edits the information table of one asset type: one row per asset, one column per
    /// information field. With an ID set only those assets are shown (and get a row even when
    /// they have no information yet). Save writes the values back and stores the project's
    /// information tables.
    /// </summary>
    public partial class frmEditDataTable : DevExpress.XtraEditors.XtraForm
    {
        const string IDColumn = InfoTable.AssetIdQueryField;

        InfoTable m_pInfoTable = null;
        DataTable m_pData = null;
        int m_nAssetType = -1;
        public bool m_bOK = false;

        public frmEditDataTable()
        {
            InitializeComponent();
        }

        public bool Init(InfoTable pInfoTable, int nAssetType, HashSet<string> pIDSet = null)
        {
            if (pInfoTable?.TableInfo?.Fields == null || pInfoTable.TableInfo.Fields.Count < 1)
            {
                ServiceModule.ShowMsg("The information table has no fields.", MessageCategory.Warning);
                return false;
            }
            m_pInfoTable = pInfoTable;
            m_nAssetType = nAssetType;
            // Ensures ElmInfos exists, so the lookups in Init and Save need no null check.
            m_pInfoTable.ElmInfos ??= new Dictionary<string, ElementInfo>();
            m_bOK = false;

            m_pData = new DataTable("InfoTable");
            m_pData.Columns.Add(IDColumn, typeof(string)).ReadOnly = true;
            foreach (FieldInfo pField in pInfoTable.TableInfo.Fields)
            {
                // Unnamed fields are skipped, and for duplicate names the first field wins. A
                // field named like the ID column is skipped too, because that column already
                // exists.
                if (string.IsNullOrEmpty(pField.Name) || m_pData.Columns.Contains(pField.Name))
                    continue;
                DataColumn pColumn = m_pData.Columns.Add(pField.Name, pField.GetFieldType());
                pColumn.Caption = string.IsNullOrEmpty(pField.Alias) ? pField.Name : pField.Alias;
            }

            IEnumerable<string> pIDs = pIDSet != null ? pIDSet : m_pInfoTable.ElmInfos.Keys;
            // Empty IDs are dropped and the rest are sorted ignoring case. For example, "b1",
            // "A2", "a1" become "a1", "A2", "b1".
            foreach (string sID in pIDs.Where(p => !string.IsNullOrEmpty(p)).OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
            {
                DataRow pRow = m_pData.NewRow();
                pRow[IDColumn] = sID;
                if (m_pInfoTable.ElmInfos.TryGetValue(sID, out ElementInfo pElement) && pElement?.ElmInfo != null)
                {
                    foreach (DataColumn pColumn in m_pData.Columns)
                    {
                        // A missing or null stored value leaves the cell DBNull.
                        if (pColumn.ColumnName == IDColumn || !pElement.ElmInfo.TryGetValue(pColumn.ColumnName, out object value) || value == null)
                            continue;
                        // A value that cannot be converted leaves the cell empty without a
                        // message. For example, "abc" stays empty in a double column.
                        try { pRow[pColumn] = Convert.ChangeType(value, pColumn.DataType); }
                        catch (Exception) { }
                    }
                }
                m_pData.Rows.Add(pRow);
            }
            // Marks the loaded rows as unchanged, so only the user's edits show as changes.
            m_pData.AcceptChanges();

            gridControl1.DataSource = m_pData;
            gridView1.BestFitColumns();
            // Falls back to the numeric asset type when no name is available.
            Text = "Information Table - " + (AssetService.GetInstance().AssetRegInfo?.GetAssetTypeName(nAssetType) ?? nAssetType.ToString()) + " (" + m_pData.Rows.Count + " assets)";
            return true;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited, so it is included in the copy below.
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            foreach (DataRow pRow in m_pData.Rows)
            {
                string sID = pRow[IDColumn] as string;
                if (string.IsNullOrEmpty(sID))
                    continue;
                if (!m_pInfoTable.ElmInfos.TryGetValue(sID, out ElementInfo pElement) || pElement == null)
                {
                    // An asset without information gets a record only once it holds a value.
                    if (m_pData.Columns.Cast<DataColumn>().All(c => c.ColumnName == IDColumn || pRow.IsNull(c)))
                        continue;
                    pElement = new ElementInfo();
                    m_pInfoTable.ElmInfos[sID] = pElement;
                }
                foreach (DataColumn pColumn in m_pData.Columns)
                {
                    if (pColumn.ColumnName == IDColumn)
                        continue;
                    // Every field column is written, and DBNull becomes null, so a cleared cell
                    // overwrites the old value with null.
                    pElement.ElmInfo[pColumn.ColumnName] = pRow.IsNull(pColumn) ? null : pRow[pColumn];
                }
            }
            // On failure, ElmInfos already holds the edited values, but the form stays open and
            // m_bOK stays false.
            if (!AssetService.GetInstance().SaveInfoTables())
            {
                ServiceModule.ShowMsg("Could not save the information table.", MessageCategory.Error);
                return;
            }
            // Marks all rows unchanged once the store succeeded.
            m_pData.AcceptChanges();
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
