#nullable disable
using CyneTra.Core.Water;
using DevExpress.XtraCharts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Report
{
    /// <summary>
    /// Pump energy report of a model run: utilization, efficiency, energy per volume, average
    /// and peak power and cost per day of each pump, the total cost, and a chart of the cost
    /// per pump.
    /// </summary>
    public partial class frmEnergyReport : DevExpress.XtraEditors.XtraForm
    {
        public frmEnergyReport()
        {
            InitializeComponent();
        }

        public bool Init(List<Energy> pList, float rTotalCost)
        {
            if (pList == null || pList.Count < 1)
                return false;
            gridControl1.DataSource = pList;
            gridView1.OptionsBehavior.Editable = false;
            gridView1.BestFitColumns();
            lblTotal.Text = "Total cost per day: " + rTotalCost.ToString("#,##0.00", CultureInfo.CurrentCulture);

            chart.Series.Clear();
            Series pSeries = new Series("Cost per day", ViewType.Bar);
            pSeries.DataSource = pList;
            pSeries.ArgumentScaleType = ScaleType.Qualitative;
            pSeries.ArgumentDataMember = "AssetId";
            pSeries.ValueScaleType = ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { "CostPerDay" });
            chart.Series.Add(pSeries);
            return true;
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog pDialog = new SaveFileDialog())
            {
                pDialog.Filter = "CSV files (*.csv)|*.csv";
                pDialog.FileName = "EnergyReport.csv";
                if (pDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    gridView1.ExportToCsv(pDialog.FileName, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not export the report. " + ex.Message, Text);
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
