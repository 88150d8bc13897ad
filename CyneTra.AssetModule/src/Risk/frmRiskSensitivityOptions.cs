/*
 * Shows and edits the risk sensitivity options of a RiskSensibilityInfo. Init copies its LOF and
 * COF weight limits and three flags into the controls, and the OK button checks the entered values
 * and writes them back into the same Options object. If any check fails, nothing is written and
 * the form stays open. Callers call Init before showing the dialog and then read m_bOK, because
 * only a successful OK sets it.
 */
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Risk
{
    internal partial class frmRiskSensitivityOptions : Form
    {
        /// <summary>
        /// SaveData writes the accepted values straight into this object's Options.
        /// </summary>
        public RiskSensibilityInfo m_pDataInfo;
        /// <summary>
        /// Stays false unless OK passes every check. The OK button has no DialogResult, so this
        /// flag is how the caller learns the edits were saved.
        /// </summary>
        public bool m_bOK = false;

        public frmRiskSensitivityOptions()
        {
            InitializeComponent();
        }

        public bool Init(RiskSensibilityInfo pDataInfo)
        {
            // Reset so that a reused form does not report an earlier OK.
            m_bOK = false;
            m_pDataInfo = pDataInfo;
            return ReadData();
        }

        private bool ReadData()
        {
            txtMinLOFWeight.Text = m_pDataInfo.Options.MinLOFLimit.ToString();
            txtMaxLOFWeight.Text = m_pDataInfo.Options.MaxLOFLimit.ToString();
            txtMinCOFWeight.Text = m_pDataInfo.Options.MinCOFLimit.ToString();
            txtMaxCOFWeight.Text = m_pDataInfo.Options.MaxCOFLimit.ToString();
            chkSummaryByLength.Checked = m_pDataInfo.Options.SummaryByLength;
            chkLabelPercentage.Checked = m_pDataInfo.Options.LabelPercentage;
            chkAutoRun.Checked = m_pDataInfo.Options.AutoRun;

            return true;
        }

        private bool SaveData()
        {
            // The min boxes are disabled in the designer, so these values are normally the ones
            // ReadData loaded. A minimum may be zero, but a maximum must be positive and strictly
            // above its minimum: 0 and 5 pass, while 5 and 5 fail.
            double dMinLOF = StringHandling.Str2Dbl(txtMinLOFWeight.Text, 0);
            if (dMinLOF < 0)
            {
                MessageBox.Show("Min. LOF weight should be greater than 0.");
                return false;
            }

            double dMaxLOF = StringHandling.Str2Dbl(txtMaxLOFWeight.Text, 0);
            if (dMaxLOF <= 0)
            {
                MessageBox.Show("Max. LOF weight should be greater than 0.");
                return false;
            }

            if (dMinLOF >= dMaxLOF)
            {
                MessageBox.Show("Max. LOF weight should be greater than min. LOF weight.");
                return false;
            }

            double dMinCOF = StringHandling.Str2Dbl(txtMinCOFWeight.Text, 0);
            if (dMinCOF < 0)
            {
                MessageBox.Show("Min. COF weight should be greater than 0.");
                return false;
            }

            double dMaxCOF = StringHandling.Str2Dbl(txtMaxCOFWeight.Text, 0);
            if (dMaxCOF <= 0)
            {
                MessageBox.Show("Max. COF weight should be greater than 0.");
                return false;
            }

            if (dMinCOF >= dMaxCOF)
            {
                MessageBox.Show("Max. COF weight should be greater than min. COF weight.");
                return false;
            }

            // Reached only when both pairs pass, so Options never holds a half-applied edit.
            m_pDataInfo.Options.MinLOFLimit = dMinLOF;
            m_pDataInfo.Options.MaxLOFLimit = dMaxLOF;
            m_pDataInfo.Options.MinCOFLimit = dMinCOF;
            m_pDataInfo.Options.MaxCOFLimit = dMaxCOF;
            m_pDataInfo.Options.SummaryByLength = chkSummaryByLength.Checked;
            m_pDataInfo.Options.LabelPercentage = chkLabelPercentage.Checked;
            m_pDataInfo.Options.AutoRun = chkAutoRun.Checked;

            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                Close();
            }
        }
    }
}
