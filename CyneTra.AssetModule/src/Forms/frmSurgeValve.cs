#nullable disable
using CyneTra.Core.Water.Surge;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Surge
{
    /// <summary>
    /// Properties of a surge (transient) protection valve of the surge model. They are written to the valve on OK.
    /// </summary>
    public partial class frmSurgeValve : Form
    {
        OptionsPropertyView m_pView = null;
        public bool m_bOK = false;

        public frmSurgeValve()
        {
            InitializeComponent();
        }

        public bool Init(SurgeValve pDataInfo)
        {
            if (pDataInfo == null)
                return false;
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
