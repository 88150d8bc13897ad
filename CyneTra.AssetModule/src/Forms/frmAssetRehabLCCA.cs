/*
 * Edits one LCCAInfo in place and saves it through the asset service. Init copies the stored rates
 * (shown as percents), the risk source index, the rehab option and the three cost curves into the
 * controls. SaveData reads them back into the same object and saves the registration. Save stops
 * there. Run also computes the plans, stores them, closes the dialog and opens the plan report,
 * and it proceeds only when SaveData succeeds.
 */
#nullable disable
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Common;
using CyneTra.Core.Rehab;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Life cycle cost analysis (LCCA) of the pipes: interest and discount rates, where the
    /// risk comes from (LOF results or the ML/AI prediction), the rehab action that answers the
    /// risk, and the Weibull-type cost curves (eta, beta, gamma) of risk, operation and
    /// maintenance. Run saves the settings, computes the plan of every pipe, stores it and opens
    /// the LCCA report.
    /// </summary>
    public partial class frmAssetRehabLCCA : DevExpress.XtraEditors.XtraForm
    {
        LCCAInfo m_pLCCAInfo = null;
        List<LCCACostCurve> m_pCurves = null;
        public bool m_bOK = false;

        public frmAssetRehabLCCA()
        {
            InitializeComponent();
        }

        public bool Init(LCCAInfo pLCCAInfo)
        {
            if (pLCCAInfo == null)
                return false;
            m_pLCCAInfo = pLCCAInfo;
            m_bOK = false;

            // Rates are stored as fractions and shown as percents in invariant culture; for
            // example 0.25 shows as "25".
            txtInterest.Text = (pLCCAInfo.InterestRate * 100).ToString(CultureInfo.InvariantCulture);
            txtDiscount.Text = (pLCCAInfo.DiscountRate * 100).ToString(CultureInfo.InvariantCulture);
            cmbRiskSource.Items.Clear();
            cmbRiskSource.Items.AddRange(new object[] { "ML/AI failure prediction", "Likelihood of failure (risk analysis)" });
            // Clamps the stored index to the two items: 5 selects the likelihood item (index 1),
            // and -1 selects the ML/AI item.
            cmbRiskSource.SelectedIndex = Math.Max(0, Math.Min(cmbRiskSource.Items.Count - 1, pLCCAInfo.LCCARiskDataSource));
            cmbRiskRehab.Items.Clear();
            foreach (LCCARiskRehabOption nOption in Enum.GetValues(typeof(LCCARiskRehabOption)))
                cmbRiskRehab.Items.Add(nOption);
            cmbRiskRehab.SelectedItem = pLCCAInfo.LCCARiskRehabOption;

            // A missing curve is replaced by a new named one. SaveData writes the curves back by
            // position 0, 1 and 2, so this order must stay Risk, Operation, Maintenance.
            m_pCurves = new List<LCCACostCurve>
            {
                pLCCAInfo.Risk ?? new LCCACostCurve("Risk"),
                pLCCAInfo.Operation ?? new LCCACostCurve("Operation"),
                pLCCAInfo.Maintenance ?? new LCCACostCurve("Maintenance")
            };
            gridControl1.DataSource = m_pCurves;
            // The Name column is read-only so that each row keeps the curve it stands for.
            if (gridView1.Columns["Name"] != null)
                gridView1.Columns["Name"].OptionsColumn.AllowEdit = false;
            return true;
        }

        private static bool ReadPercent(TextBox pBox, string sName, out double rRate)
        {
            rRate = 0;
            // Tries invariant culture first, then the current one. "3,5" fails the invariant parse
            // but parses as 3.5 where comma is the decimal separator, giving a rate of 0.035.
            if (!double.TryParse(pBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double rPercent) &&
                !double.TryParse(pBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out rPercent))
            {
                MessageBox.Show("Invalid " + sName + ".", "LCCA");
                return false;
            }
            rRate = rPercent / 100.0;
            return true;
        }

        /// <summary>
        /// Writes the dialog into the LCCA settings and saves them with the registration.
        /// </summary>
        private bool SaveData()
        {
            if (!ReadPercent(txtInterest, "interest rate", out double rInterest) || !ReadPercent(txtDiscount, "discount rate", out double rDiscount))
                return false;
            // Commits a cell still being edited so that typed curve values reach the curve objects
            // before they are saved.
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            m_pLCCAInfo.InterestRate = rInterest;
            m_pLCCAInfo.DiscountRate = rDiscount;
            // SelectedIndex is -1 when nothing is selected, and that is stored as 0.
            m_pLCCAInfo.LCCARiskDataSource = Math.Max(0, cmbRiskSource.SelectedIndex);
            // The stored option changes only when an item is selected.
            if (cmbRiskRehab.SelectedItem is LCCARiskRehabOption nOption)
                m_pLCCAInfo.LCCARiskRehabOption = nOption;
            m_pLCCAInfo.Risk = m_pCurves[0];
            m_pLCCAInfo.Operation = m_pCurves[1];
            m_pLCCAInfo.Maintenance = m_pCurves[2];
            return AssetService.GetInstance().SaveAssetRegInfo();
        }

        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;

            // Disabling the button during the await blocks a second run from another click. The
            // finally block restores the button and cursor even if the run throws.
            btnRun.Enabled = false;
            Cursor = Cursors.WaitCursor;
            List<LCCARehabPlan> pPlans;
            try
            {
                pPlans = await AssetModule.RunLCCAAsync(m_pLCCAInfo);
            }
            finally
            {
                Cursor = Cursors.Default;
                btnRun.Enabled = true;
            }
            // With no plans, the saved settings remain and the dialog stays open.
            if (pPlans == null)
                return;
            if (!AssetService.GetInstance().SaveLCCARehabPlanToDB(pPlans))
            {
                ServiceModule.ShowMsg("Could not save the LCCA results.", MessageCategory.Error);
                return;
            }

            m_bOK = true;
            Close();
            // The report gets the same plans that were just stored.
            AssetModule.AssetRiskDetailReport(DetailReportType.LCCARehabPlan, pPlans);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
