#nullable disable
using CyneTra.Core.Water.Surge;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Surge
{
    /// <summary>The speed a wave speed calculation gave, and whether it goes to the selected pipes.</summary>
    public class WaveSpeedCalculatedEventArgs : EventArgs
    {
        public double CalculatedSpeed { get; set; }
        public bool ApplyToSelection { get; set; }
    }

    /// <summary>
    /// Pressure wave speed calculator of a surge model (Korteweg's thin-walled pipe relation):
    /// a = sqrt((K/ρ) / (1 + (K/E)(D/e)·c1)), with the fluid's bulk modulus K and density ρ, the
    /// pipe wall's elastic modulus E, diameter D and wall thickness e, and c1 from the pipe's
    /// restraint and Poisson's ratio μ (anchored at the upstream end: 1 - μ/2; anchored
    /// throughout: 1 - μ²; expansion joints throughout: 1). US units: psi, inches, ft/s; SI: GPa,
    /// mm, m/s. The inputs are kept in the model's WaveSpeed settings; each calculation raises
    /// WaveSpeedCalculated, with ApplyToSelection when the selected pipes are to take it.
    /// </summary>
    public partial class frmWaveSpeed : Form
    {
        const double PsiToPa = 6894.757293168;
        WaveSpeed m_pInfo = null;
        bool m_bUSUnit = true;
        /// <summary>The number of selected pipes, set before Init; 0 leaves the selection choice off.</summary>
        public int m_nSelection = 0;

        public event EventHandler<WaveSpeedCalculatedEventArgs> WaveSpeedCalculated;

        public frmWaveSpeed()
        {
            InitializeComponent();
        }

        public bool Init(WaveSpeed pInfo)
        {
            if (pInfo == null)
                return false;
            m_pInfo = pInfo;
            m_bUSUnit = ModelWrapper.IsUSUnit();
            lblBulk.Text = m_bUSUnit ? "Fluid bulk modulus (psi):" : "Fluid bulk modulus (GPa):";
            lblModulus.Text = m_bUSUnit ? "Pipe elastic modulus (psi):" : "Pipe elastic modulus (GPa):";
            lblDiameter.Text = m_bUSUnit ? "Pipe diameter (in):" : "Pipe diameter (mm):";
            lblThickness.Text = m_bUSUnit ? "Wall thickness (in):" : "Wall thickness (mm):";
            txtBulk.Text = pInfo.FluidBulkModulus.ToString();
            txtGravity.Text = pInfo.SpecificGravity.ToString();
            txtModulus.Text = pInfo.ElasticModulus.ToString();
            txtDiameter.Text = pInfo.Diameter.ToString();
            txtThickness.Text = pInfo.WallThickness.ToString();
            txtPoisson.Text = pInfo.PoissonRatio.ToString();
            cmbRestraint.SelectedIndex = Math.Max(0, Math.Min(cmbRestraint.Items.Count - 1, pInfo.Restraint));
            chkApplyToSelection.Text = "Apply to the " + m_nSelection + " selected pipe(s)";
            chkApplyToSelection.Enabled = m_nSelection > 0;
            chkApplyToSelection.Checked = false;
            return true;
        }

        static bool ReadPositive(TextBox pBox, out double rValue) => double.TryParse(pBox.Text, out rValue) && rValue > 0;

        /// <summary>Wave speed in ft/s (US) or m/s (SI); NaN when an input is missing or out of range.</summary>
        private double Calculate()
        {
            if (!ReadPositive(txtBulk, out double rBulk) || !ReadPositive(txtGravity, out double rGravity) || !ReadPositive(txtModulus, out double rModulus)
                || !ReadPositive(txtDiameter, out double rDiameter) || !ReadPositive(txtThickness, out double rThickness)
                || !double.TryParse(txtPoisson.Text, out double rPoisson) || rPoisson < 0 || rPoisson >= 0.5)
            {
                MessageBox.Show("Please enter positive values, and a Poisson's ratio from 0 to 0.5.", Text);
                return double.NaN;
            }

            m_pInfo.FluidBulkModulus = rBulk;
            m_pInfo.SpecificGravity = rGravity;
            m_pInfo.ElasticModulus = rModulus;
            m_pInfo.Diameter = rDiameter;
            m_pInfo.WallThickness = rThickness;
            m_pInfo.PoissonRatio = rPoisson;
            m_pInfo.Restraint = cmbRestraint.SelectedIndex;

            double rToPa = m_bUSUnit ? PsiToPa : 1e9;
            double K = rBulk * rToPa, E = rModulus * rToPa, rho = 1000.0 * rGravity;
            double c1 = m_pInfo.Restraint switch
            {
                0 => 1 - rPoisson / 2,
                1 => 1 - rPoisson * rPoisson,
                _ => 1.0
            };
            double a = Math.Sqrt(K / rho / (1 + K / E * (rDiameter / rThickness) * c1));
            return m_bUSUnit ? a / 0.3048 : a;
        }

        private void btnCalculate_Click(object sender, EventArgs e)
        {
            double rSpeed = Calculate();
            if (double.IsNaN(rSpeed)) return;
            rSpeed = Math.Round(rSpeed, 1);
            txtSpeed.Text = rSpeed.ToString() + (m_bUSUnit ? " ft/s" : " m/s");
            WaveSpeedCalculated?.Invoke(this, new WaveSpeedCalculatedEventArgs
            {
                CalculatedSpeed = rSpeed,
                ApplyToSelection = chkApplyToSelection.Enabled && chkApplyToSelection.Checked
            });
        }
    }
}
