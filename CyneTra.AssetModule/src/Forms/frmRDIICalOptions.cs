#nullable disable
using CyneTra.Core.Calibration;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule.RDII
{
    /// <summary>
    /// RDII calibration options: the event extraction settings (range, rainfall depth, dry hours), the genetic search (population, generations) and the R, T, K and area limits. They are written to the calibration on OK.
    /// </summary>
    public partial class frmRDIICalOptions : Form
    {
        OptionsPropertyView m_pView = null;
        public bool m_bOK = false;

        public frmRDIICalOptions()
        {
            InitializeComponent();
        }

        public bool Init(RDIICalibrationInfo pCalibrationInfo)
        {
            if (pCalibrationInfo == null)
                return false;
            m_pView = new OptionsPropertyView(pCalibrationInfo, "MinRange", "MaxRange", "MinRainfallDepth", "DryHours", "IncludeUpstramSewershed",
                "Population", "Generation", "AutoRun", "AreaChange", "AreaNoChange", "MaxAreaLimit",
                "MinRLimit", "MaxRLimit", "MinTLimit", "MaxTLimit", "MinKLimit", "MaxKLimit");
            propertyGrid1.SelectedObject = m_pView;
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
