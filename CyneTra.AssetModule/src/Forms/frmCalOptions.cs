#nullable disable
using CyneTra.Core.Calibration;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Subcatchment calibration options: the change limit and whether runs start on their own. The options given to Init are changed on OK.
    /// </summary>
    public partial class frmCalOptions : Form
    {
        OptionsPropertyView m_pView = null;
        public bool m_bOK = false;

        public frmCalOptions()
        {
            InitializeComponent();
        }

        public bool Init(CalibrationOption pOption)
        {
            if (pOption == null)
                return false;
            m_pView = new OptionsPropertyView(pOption);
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
