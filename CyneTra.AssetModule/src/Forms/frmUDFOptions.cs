#nullable disable
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Project-wide UDF (unidirectional flushing) options: where hydrants, valves and catch
    /// basins come from, their search distances, the emitter and orifice coefficients, labels,
    /// sequence colours and the flush book title. They are saved with the asset registration.
    /// </summary>
    public partial class frmUDFOptions : Form
    {
        OptionsPropertyView m_pView = null;
        AssetRegInfo m_pRegInfo = null;
        public bool m_bOK = false;

        public frmUDFOptions()
        {
            InitializeComponent();
        }

        public Task<bool> InitAsync(AssetRegInfo pRegInfo)
        {
            if (pRegInfo == null)
                return Task.FromResult(false);
            m_pRegInfo = pRegInfo;
            if (pRegInfo.UDFOptions == null)
                pRegInfo.UDFOptions = new UDFOptions();
            m_pView = new OptionsPropertyView(pRegInfo.UDFOptions);
            propertyGrid1.SelectedObject = m_pView;
            m_bOK = false;
            return Task.FromResult(true);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            propertyGrid1.Refresh();
            m_pView.Apply();
            if (!AssetService.GetInstance().SaveAssetRegInfo())
                return;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
