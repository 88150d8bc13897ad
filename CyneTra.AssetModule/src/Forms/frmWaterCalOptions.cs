#nullable disable
using CyneTra.Core.Calibration;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Water calibration options: valve and roughness limits, the genetic search (population, generations, deviation), steady state and boundary conditions. The options given to Init are changed on OK.
    /// </summary>
    public partial class frmWaterCalOptions : Form
    {
        OptionsPropertyView m_pView = null;
        public bool m_bOK = false;

        public frmWaterCalOptions()
        {
            InitializeComponent();
        }

        public bool Init(WaterCalibrationOption pOption, bool bFireflowTest)
        {
            if (pOption == null)
                return false;
            m_pView = new OptionsPropertyView(pOption);
            propertyGrid1.SelectedObject = m_pView;
            Text = bFireflowTest ? "Fire Flow Test Calibration Options" : "Calibration Options";
            m_bOK = false;
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            propertyGrid1.Refresh();
            m_pView.Apply();
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
