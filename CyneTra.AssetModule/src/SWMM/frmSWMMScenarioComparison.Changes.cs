/*
 * When the tree node selected is in the "Matched" group, each report-grid row is compared with the
 * first entry of its CurrentScenario list, one visible column at a time. Rows with any difference
 * get Changed set to "Y". The order-field column is then filtered to 'Y', so the grid shows just
 * the changed rows.
 */
using System;
using System.Data;
using System.Windows.Forms;

using CyneTra.Core.Utl;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraGrid.Columns;

using System.Reflection;
using System.Linq;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmSWMMScenarioComparison : Form
    {
        private void btnChanges_Click(object sender, EventArgs e)
        {
            TreeNode oNode = tree.SelectedNode;
            if (oNode == null) return;

            string caption = oNode.Text;

            if (string.IsNullOrEmpty(caption)) return;

            string summaryToken = StringHandling.GetFirstToken(caption, "(");

            if (string.IsNullOrEmpty(summaryToken)) return;

            string token = StringHandling.GetFirstToken(summaryToken, "-");
            // The part of the caption before "(" and then before "-" has to be exactly "Matched".
            // Any other group leaves the grid as it is.
            if (token != "Matched") return;

            if (gridViewReport.DataSource == null) return;
            if (gridViewReport.Columns.ColumnByFieldName(m_sOrderField) == null) return;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                dynamic dd = gridViewReport.DataSource;
                foreach (dynamic oObj in dd)
                {
                    if (!(oObj is IChanged )) continue;
                    IChanged c = oObj;
                    // Rows that are already flagged are skipped, and nothing here clears a flag,
                    // so flags build up over repeated clicks.
                    if (c.Changed == "Y") continue;

                    dynamic curScenario = oObj.GetType().GetProperty("CurrentScenario");
                    // A row type with no CurrentScenario property stops the whole method, and then
                    // no filter is applied.
                    if (curScenario == null) return;

                    dynamic sc = curScenario.GetValue(oObj);
                    if ((sc == null) || (sc.Count < 1)) continue;

                    for (int i=0; i<gridViewReport.Columns.Count;i++)
                    {
                        if (!gridViewReport.Columns[i].Visible) continue;
                        string field = gridViewReport.Columns[i].FieldName;

                        if (field == "AssetId" || field == "ID" || field == "CurrentScenario") continue;
                        dynamic mainObj = oObj.GetType().GetProperty(field);
                        if (mainObj == null) continue;

                        string mainValue = "";
                        string scnValue = "";

                        dynamic col = mainObj.GetValue(oObj);
                        if (col != null)
                        {
                            mainValue = col.ToString();
                        }

                        // The property taken from the row's type is read from sc[0], so the
                        // scenario entry has to have the same property, or the exception is
                        // swallowed below.
                        dynamic scnCol = mainObj.GetValue(sc[0]);
                        if (scnCol != null)
                        {
                            scnValue = scnCol.ToString();
                        }

                        // Values are compared as text, and null and empty both become "", so that
                        // pair is not a change.
                        if (mainValue != scnValue)
                        {
                            c.Changed = "Y";
                            break;
                        }
                    }
                }

                gridViewReport.Columns[m_sOrderField].FilterInfo = new ColumnFilterInfo(m_sOrderField + @"='Y'");
            }
            catch (Exception)
            {
            }

            // This runs after normal completion and after a swallowed exception, but not after the
            // return inside the loop.
            Cursor.Current = Cursors.Default;
        }
    }
}
