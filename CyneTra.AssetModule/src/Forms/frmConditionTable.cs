#nullable disable
using System;
using System.Collections;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Survey
{
    /// <summary>
    /// The conditions (observed defects) of the loaded inspections in one table, to review and
    /// correct them together. Rows are the callers' condition objects, edited in place.
    /// </summary>
    public partial class frmConditionTable : DevExpress.XtraEditors.XtraForm
    {
        public frmConditionTable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes a list of pipe or manhole conditions; returns false when it is empty.
        /// </summary>
        public bool Init(IList pConditions)
        {
            if (pConditions == null || pConditions.Count < 1)
                return false;
            gridControl1.DataSource = pConditions;
            foreach (string sKey in new[] { "UID", "ConditionID", "InspectionID" })
                if (gridView1.Columns[sKey] != null)
                    gridView1.Columns[sKey].OptionsColumn.AllowEdit = false;
            gridView1.BestFitColumns();
            Text = "Condition Table (" + pConditions.Count + " conditions)";
            return true;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            Close();
        }
    }
}
