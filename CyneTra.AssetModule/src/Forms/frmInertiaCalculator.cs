#nullable disable
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Surge
{
    /// <summary>
    /// Pump inertia calculator of a surge pump: from the rated flow, head, speed and efficiency
    /// it calculates the pump power, the inertia of the pump (fairly old, or small and
    /// lightweight pumps) and of its motor, and their sums, with Thorley's empirical relations
    /// (inertia in kg·m², from power in kW and speed in thousands of rpm; lb·ft² in US units).
    /// It also picks the pump file (Suter curve) whose specific speed is nearest the pump's.
    /// The results and the chosen PumpFile are written to the SurgePumpInertia given to Init.
    /// </summary>
    public partial class frmInertiaCalculator : Form
    {
        const double KgM2ToLbFt2 = 23.7304;
        SurgePumpInertia m_pInfo = null;
        List<SurgePumpFile> m_pPumpFiles = null;
        public bool m_bOK = false;

        public frmInertiaCalculator()
        {
            InitializeComponent();
        }

        public bool Init(SurgePumpInertia pInfo)
        {
            if (pInfo == null)
                return false;
            m_pInfo = pInfo;
            m_bOK = false;
            m_pPumpFiles = SurgePumpFile.GetSeeds();
            cmbPumpFile.Items.Clear();
            foreach (SurgePumpFile pFile in m_pPumpFiles)
                cmbPumpFile.Items.Add(pFile.ID);
            if (!string.IsNullOrEmpty(pInfo.PumpFile))
                cmbPumpFile.SelectedItem = pInfo.PumpFile;
            propertyGrid1.SelectedObject = pInfo;
            return true;
        }

        bool IsUSUnit => (int)m_pInfo.FlowUnit <= (int)FlowUnit.AFD;

        /// <summary>Fills the power and inertia results and selects the nearest pump file; false when an input is not positive.</summary>
        private bool Calculate()
        {
            if (m_pInfo.RatedFlow <= 0 || m_pInfo.RatedHead <= 0 || m_pInfo.RatedSpeed <= 0 || m_pInfo.Efficiency <= 0 || m_pInfo.Efficiency > 100)
            {
                MessageBox.Show("Rated flow, head and speed must be greater than 0, and the efficiency between 0 and 100.", Text);
                return false;
            }

            double rFlowCMS = ModelUtl.FlowUnitConversion(m_pInfo.RatedFlow, m_pInfo.FlowUnit, FlowUnit.CMS);
            double rHeadM = IsUSUnit ? m_pInfo.RatedHead * 0.3048 : m_pInfo.RatedHead;
            // Shaft power: water power over the efficiency (a percentage).
            double rPowerKW = 9.80665 * rFlowCMS * rHeadM / (m_pInfo.Efficiency / 100.0);
            double n = m_pInfo.RatedSpeed / 1000.0;
            double rFactor = IsUSUnit ? KgM2ToLbFt2 : 1.0;

            double rOldPump = 0.03768 * Math.Pow(rPowerKW / (n * n * n), 0.9556) * rFactor;
            double rSmallPump = 0.03407 * Math.Pow(rPowerKW / (n * n * n), 0.844) * rFactor;
            double rMotor = 0.0043 * Math.Pow(rPowerKW / n, 1.48) * rFactor;

            m_pInfo.HP = Math.Round(rPowerKW / 0.745699872, 2);
            m_pInfo.OldPump = Math.Round(rOldPump, 3);
            m_pInfo.SmallPump = Math.Round(rSmallPump, 3);
            m_pInfo.Motor = Math.Round(rMotor, 3);
            m_pInfo.CombinedOldPump = Math.Round(rOldPump + rMotor, 3);
            m_pInfo.CombinedSmallPump = Math.Round(rSmallPump + rMotor, 3);

            // Specific speed at the rated point: rpm, gpm and ft (US) or rpm, m3/s and m (SI).
            double rSpecificSpeed = IsUSUnit
                ? m_pInfo.RatedSpeed * Math.Sqrt(ModelUtl.FlowUnitConversion(m_pInfo.RatedFlow, m_pInfo.FlowUnit, FlowUnit.GPM)) / Math.Pow(m_pInfo.RatedHead, 0.75)
                : m_pInfo.RatedSpeed * Math.Sqrt(rFlowCMS) / Math.Pow(rHeadM, 0.75);
            SurgePumpFile pNearest = m_pPumpFiles.OrderBy(p => Math.Abs((IsUSUnit ? p.SpeedUS : p.SpeedSI) - rSpecificSpeed)).FirstOrDefault();
            if (pNearest != null) cmbPumpFile.SelectedItem = pNearest.ID;
            lblSpecificSpeed.Text = "Specific speed: " + rSpecificSpeed.ToString("0.#");

            propertyGrid1.Refresh();
            return true;
        }

        private void btnCalculate_Click(object sender, EventArgs e)
        {
            Calculate();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (!Calculate()) return;
            m_pInfo.PumpFile = cmbPumpFile.SelectedItem as string;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
