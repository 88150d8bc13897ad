#nullable disable
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using DevExpress.XtraGrid.Columns;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Report
{
    /// <summary>
    /// Shows the data behind a graph as a table and exports it. The data is a list of
    /// TSDataInfo rows (ID, Field1..Field20) with one FieldDisplayInfo per column in that order,
    /// giving each column's caption and visibility, or a DataTable shown as it is.
    /// </summary>
    public partial class frmGraphDataReport : DevExpress.XtraEditors.XtraForm
    {
        public frmGraphDataReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when there is no data to show.
        /// </summary>
        public bool Init(string sTitle, object pData, FieldDisplayInfo[] pFieldInfos = null)
        {
            if (pData == null)
                return false;
            if (pData is DataTable pTable)
            {
                if (pTable.Columns.Count < 1)
                    return false;
            }
            else if (!(pData is IList))
            {
                return false;
            }

            Text = string.IsNullOrEmpty(sTitle) ? "Report" : sTitle;
            gridView1.Columns.Clear();
            gridControl1.DataSource = pData;
            if (gridView1.Columns.Count == 0)
                gridView1.PopulateColumns();

            if (pFieldInfos != null)
            {
                // Field infos follow the column order: the ID column, then Field1, Field2, ...
                for (int i = 0; i < gridView1.Columns.Count; i++)
                {
                    GridColumn pColumn = gridView1.Columns[i];
                    FieldDisplayInfo pInfo = i < pFieldInfos.Length ? pFieldInfos[i] : null;
                    if (pInfo == null || !pInfo.Visible)
                    {
                        pColumn.Visible = false;
                        continue;
                    }
                    pColumn.Visible = true;
                    pColumn.VisibleIndex = i;
                    if (!string.IsNullOrEmpty(pInfo.Caption))
                        pColumn.Caption = pInfo.Caption;
                }
            }
            gridView1.OptionsBehavior.Editable = false;
            gridView1.BestFitColumns();
            return true;
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog pDialog = new SaveFileDialog())
            {
                pDialog.Filter = "CSV files (*.csv)|*.csv";
                pDialog.FileName = "GraphData.csv";
                if (pDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    gridView1.ExportToCsv(pDialog.FileName, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not export the data. " + ex.Message, Text);
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
