#nullable disable
using CyneTra.Application;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Editor of a live (real-time) model: its description, the monitored parameter and
    /// asset, the live data items it reads, and the run options (run interval, stop on error,
    /// hot start). The durations are run state that is not saved, so they are not shown. Save
    /// stores the model in the project (m_bOK).
    /// </summary>
    public partial class frmEditLiveModel : DevExpress.XtraEditors.XtraForm
    {
        LiveModelInfo m_pModelInfo = null;
        OptionsPropertyView m_pView = null;
        BindingList<LiveDataItem> m_pItems = null;
        public bool m_bOK = false;

        public frmEditLiveModel()
        {
            InitializeComponent();
        }

        public bool Init(LiveModelInfo pModelInfo)
        {
            if (pModelInfo == null)
                return false;
            m_pModelInfo = pModelInfo;
            m_bOK = false;
            m_pView = new OptionsPropertyView(pModelInfo, "Description", "Parameter", "AssetID");
            propertyGrid1.SelectedObject = m_pView;
            m_pItems = new BindingList<LiveDataItem>((pModelInfo.LiveDataItems ?? new List<LiveDataItem>()).ToList()) { AllowNew = true, AllowRemove = true };
            gridControl1.DataSource = m_pItems;
            gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();
            Text = "Live Model - " + pModelInfo.Name;
            return true;
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            frmATLiveOptions pForm = new frmATLiveOptions();
            if (!pForm.Init(m_pModelInfo))
                return;
            pForm.ShowDialog(this);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            propertyGrid1.Refresh();
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            m_pView.Apply();
            m_pModelInfo.LiveDataItems = m_pItems.Where(p => p != null).ToList();
            if (!AssetService.GetInstance().SaveLiveModelInfoToDB(m_pModelInfo))
            {
                ServiceModule.ShowMsg("Could not save live model " + m_pModelInfo.Name + ".", MessageCategory.Error);
                return;
            }
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
