#nullable disable
using CyneTra.Core.Calibration;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Boundary conditions of a fire flow test: the junction demands, tank levels, reservoir heads and link conditions the test ran under. The edited conditions are m_pDataInfo on OK.
    /// </summary>
    public partial class frmWaterBoundaryCondition : Form
    {
        OptionsPropertyView m_pView = null;
        public WaterBoundaryCondition m_pDataInfo = null;
        public bool m_bOK = false;

        public frmWaterBoundaryCondition()
        {
            InitializeComponent();
        }

        public bool Init(WaterBoundaryCondition pDataInfo)
        {
            if (pDataInfo == null)
                return false;
            m_pDataInfo = pDataInfo;
            m_pView = new OptionsPropertyView(pDataInfo);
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
