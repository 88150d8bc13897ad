/*
 * Flags each row of the report grid whose visible field values differ from the first entry of its
 * CurrentScenario collection, then filters the grid on m_sOrderField. The button handler runs only
 * when the selected tree node's text, before any "(", has "Matched" as its first "-" token, and
 * the grid has data and an m_sOrderField column. Each visible column's field name is looked up as
 * a property by reflection, and values are compared as strings. A row already flagged "Y" keeps
 * its flag, so flags build up over repeated clicks.
 */
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Core.Utl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CyneTra.AssetModule {
    public partial class frmScenarioComparison : Form {
        private void btnChanges_Click(object sender, EventArgs e) {
            TreeNode aTreeNode = tree.SelectedNode;
            if (aTreeNode == null)
                return;
            string sName = aTreeNode.Text;
            if (String.IsNullOrEmpty(sName))
                return;
            string sMatching = StringHandling.GetFirstToken(sName, "(");
            if (String.IsNullOrEmpty(sMatching))
                return;
            if (StringHandling.GetFirstToken(sMatching, "-") != "Matched")
                return;
            if (gridViewReport.DataSource == null)
                return;
            if (gridViewReport.Columns.ColumnByFieldName(m_sOrderField) == null)
                return;

            Cursor.Current = Cursors.WaitCursor;
            try {
                object aList = gridViewReport.DataSource;
                foreach (object aItem in (IEnumerable)aList) {
                    if (!(aItem is IChanged))
                        continue;
                    IChanged aIChanged = (IChanged)aItem;
                    // Rows already flagged are not compared again.
                    if (aIChanged.Changed == "Y")
                        continue;

                    PropertyInfo _PropertyInfo = aItem.GetType().GetProperty("CurrentScenario");
                    if (_PropertyInfo == null)
                        return;
                    dynamic aObject = _PropertyInfo.GetValue(aItem);
                    // A row with no current-scenario entry is never flagged.
                    if (aObject == null || aObject.Count < 1)
                        continue;

                    // loop through all fields and compare
                    for (int Index = 0; Index < gridViewReport.Columns.Count; Index++) {
                        if (gridViewReport.Columns[Index].Visible == false)
                            continue;
                        string sField = gridViewReport.Columns[Index].FieldName;
                        // Identity fields and the scenario collection itself are not compared.
                        if (sField == "AssetId"  || sField == "ID" || sField == "CurrentScenario")
                            continue;

                        PropertyInfo _PropertyInfo2 = aItem.GetType().GetProperty(sField);
                        if (_PropertyInfo2 == null)
                            continue;
                        object aObject2 = _PropertyInfo2.GetValue(aItem);
                        string sTS = "";
                        if (aObject2 != null)
                            sTS = aObject2.ToString();
                        // The property found on the row's type is read from the first scenario
                        // entry, so the comparison relies on that entry exposing the same
                        // property.
                        object aObject3 = _PropertyInfo2.GetValue(aObject[0]);

                        string sTS2 = "";
                        if (aObject3 != null)
                            sTS2 = aObject3.ToString();
                        // Null becomes "", so a null value and an empty string count as equal; the
                        // first differing column flags the row and ends its column scan.
                        if (sTS != sTS2) {
                            aIChanged.Changed = "Y";
                            break;
                        }
                    }
                }

                 // Only rows whose m_sOrderField column equals 'Y' stay visible after this filter.
                 gridViewReport.Columns[m_sOrderField].FilterInfo = new ColumnFilterInfo(m_sOrderField + "='Y'");
            } catch (Exception ) {
            }
            // This runs after the try/catch, so the default cursor comes back even when the loop
            // throws.
            Cursor.Current = Cursors.Default;
        }
    }
}
