using System;
using System.Windows.Forms;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// The project's report options: the decimals reports print and whether values show their
    /// units. The values are written to the registration only after OK.
    /// </summary>
    public partial class frmReportOptions : Form
    {
        private AssetRegInfo m_pRegInfo;

        public frmReportOptions()
        {
            InitializeComponent();
        }

        public bool Init(AssetRegInfo pRegInfo)
        {
            if (pRegInfo == null) return false;
            m_pRegInfo = pRegInfo;
            numPrecision.Value = Math.Max(numPrecision.Minimum, Math.Min(numPrecision.Maximum, pRegInfo.OutputPrecision));
            chkDisplayUnit.Checked = pRegInfo.DisplayUnit;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            m_pRegInfo.OutputPrecision = (int)numPrecision.Value;
            m_pRegInfo.DisplayUnit = chkDisplayUnit.Checked;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
