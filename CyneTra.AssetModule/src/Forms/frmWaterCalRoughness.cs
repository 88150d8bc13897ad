#nullable disable
using CyneTra.Core.Calibration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The roughness groups of a water calibration: each pipe group's roughness, the range the
    /// calibration may move it in (Min, Max), whether it is held (NoChanges) and the calibrated
    /// roughness. Editable groups are written back on OK; otherwise the table is for viewing.
    /// </summary>
    public partial class frmWaterCalRoughness : DevExpress.XtraEditors.XtraForm
    {
        AssetGroupInfo m_pGroupInfo = null;
        List<RoughnessGroup> m_pEditing = null;
        bool m_bEditable = true;
        public bool m_bOK = false;

        public frmWaterCalRoughness()
        {
            InitializeComponent();
        }

        public bool Init(AssetGroupInfo pGroupInfo, bool bEditable)
        {
            if (pGroupInfo == null)
                return false;
            m_pGroupInfo = pGroupInfo;
            m_bEditable = bEditable;
            m_bOK = false;
            // Every pipe group has a roughness group; groups made since the last edit get one.
            pGroupInfo.RoughnessGroups ??= new List<RoughnessGroup>();
            foreach (string sGroup in (pGroupInfo.PipeGroups ?? new List<PipeGroup>()).Select(p => p.Group).Where(g => !string.IsNullOrEmpty(g)).Distinct())
                if (!pGroupInfo.RoughnessGroups.Any(r => r.Group == sGroup))
                    pGroupInfo.RoughnessGroups.Add(new RoughnessGroup { Group = sGroup, Index = pGroupInfo.RoughnessGroups.Count });
            if (pGroupInfo.RoughnessGroups.Count == 0)
            {
                MessageBox.Show("There are no pipe groups. Group the pipes first.", "Roughness Groups");
                return false;
            }

            m_pEditing = Newtonsoft.Json.JsonConvert.DeserializeObject<List<RoughnessGroup>>(Newtonsoft.Json.JsonConvert.SerializeObject(pGroupInfo.RoughnessGroups));
            gridControl1.DataSource = new BindingList<RoughnessGroup>(m_pEditing) { AllowNew = false, AllowRemove = false };
            gridView1.OptionsBehavior.Editable = bEditable;
            if (gridView1.Columns["Group"] != null)
                gridView1.Columns["Group"].OptionsColumn.AllowEdit = false;
            gridView1.BestFitColumns();
            btnSave.Enabled = bEditable;
            return true;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            RoughnessGroup pInvalid = m_pEditing.FirstOrDefault(p => p.Min > p.Max);
            if (pInvalid != null)
            {
                MessageBox.Show("The minimum of group " + pInvalid.Group + " is above its maximum.", Text);
                return;
            }
            // In place: the calibration's group info is a wrapper over its own lists.
            m_pGroupInfo.RoughnessGroups.Clear();
            m_pGroupInfo.RoughnessGroups.AddRange(m_pEditing);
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
