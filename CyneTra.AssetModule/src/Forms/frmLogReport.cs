/*
 * Shows the entries given to Init in a read-only grid, newest Timestamp first, and exports the
 * grid to a CSV file the user picks. For a null list, Init returns false and the grid stays empty.
 */
#nullable disable
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Shows the project log, newest entry first, and exports it.
    /// </summary>
    public partial class frmLogReport : DevExpress.XtraEditors.XtraForm
    {
        public frmLogReport()
        {
            InitializeComponent();
        }

        public bool Init(List<LogItemInfo> pLogItems)
        {
            if (pLogItems == null)
                return false;
            // OrderByDescending sorts a new list, so the caller's list keeps its order. Entries
            // with equal timestamps keep their original relative order.
            gridControl1.DataSource = pLogItems.OrderByDescending(p => p.Timestamp).ToList();
            gridView1.OptionsBehavior.Editable = false;
            // Column widths are fitted after the data source is set, so they match the loaded
            // rows.
            gridView1.BestFitColumns();
            Text = "Project Log (" + pLogItems.Count + " entries)";
            return true;
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog pDialog = new SaveFileDialog())
            {
                pDialog.Filter = "CSV files (*.csv)|*.csv";
                pDialog.FileName = "ProjectLog.csv";
                // Cancelling the dialog writes nothing.
                if (pDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    // Export errors are shown to the user instead of being thrown out of the click
                    // handler.
                    gridView1.ExportToCsv(pDialog.FileName, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not export the log. " + ex.Message, Text);
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
