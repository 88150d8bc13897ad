#nullable disable
using CyneTra.Application;
using CyneTra.Core.ML;
using DevExpress.XtraCharts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Shows the permutation feature importance (PFI) that the ML tool wrote for the failure
    /// prediction model: a table of the attributes with their weight, change in AUC and
    /// recommendation, and a bar chart of the change in AUC, most important first.
    /// </summary>
    public partial class frmAssetPFI : DevExpress.XtraEditors.XtraForm
    {
        public frmAssetPFI()
        {
            InitializeComponent();
        }

        private void frmAssetPFI_Load(object sender, EventArgs e)
        {
            ReadData();
        }

        private bool ReadData()
        {
            List<PFI> pResult = AssetService.GetInstance().AssetRegInfo == null ? null : AssetService.GetInstance().GetPFIResult();
            if (pResult == null)
                pResult = new List<PFI>();
            // The largest drop in AUC marks the most important attribute.
            pResult = pResult.OrderBy(p => p.ChangeInAUC).ToList();

            gridControl1.DataSource = pResult;
            gridView1.OptionsBehavior.Editable = false;
            gridView1.BestFitColumns();

            chart.Series.Clear();
            Series pSeries = new Series("Change in AUC", ViewType.Bar);
            pSeries.DataSource = pResult.Select(p => new { X = p.Feature, Y = Math.Abs(p.ChangeInAUC) }).ToList();
            pSeries.ArgumentScaleType = ScaleType.Qualitative;
            pSeries.ArgumentDataMember = "X";
            pSeries.ValueScaleType = ScaleType.Numerical;
            pSeries.ValueDataMembers.AddRange(new string[] { "Y" });
            chart.Series.Add(pSeries);

            lblStatus.Text = pResult.Count == 0
                ? "No PFI results. Run the PFI calculation of the failure prediction model first."
                : pResult.Count + " attributes.";
            return true;
        }

        /// <summary>Runs the ML tool's PFI calculation on the project's asset data, then shows its result.</summary>
        private void btnCalculate_Click(object sender, EventArgs e)
        {
            AssetModule.CalulatePFI(MLAppType.FailurePrediction);
            ReadData();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            ReadData();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
