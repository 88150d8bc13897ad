/*
 * Edits the display options kept in an AssetRegInfo object: category visibility flags, unit
 * display, demand category count and a summary time range. Init must run before the form is shown,
 * because it stores the object that ReadData and SaveData use, fills the demand and time combos,
 * then loads the stored values into the controls. SaveData writes the controls back into that same
 * object in place. OK saves, sets m_bOK and closes, while Refresh Summary saves and refreshes the
 * summary output without closing.
 */
#region 

using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.AssetModule;
using System;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    internal partial class frmTwinBuilderOptions : Form
    {
        /// <summary>
        /// Edited in place, so values saved by Refresh Summary stay in the caller's object even if
        /// the dialog is then cancelled.
        /// </summary>
        private AssetRegInfo m_pRegInfo;

        /// <summary>
        /// Only okButton_Click sets this to true; Cancel or closing the window leaves it false.
        /// </summary>
        public bool m_bOK = false;

        public frmTwinBuilderOptions()
        {
            InitializeComponent();
        }

        public bool Init(AssetRegInfo pRefInfo)
        {
            m_pRegInfo = pRefInfo;

            cmbDemandCats.Items.Clear();
            // Offers counts 0 to 10, but the combo accepts typed text, which SaveData converts
            // with Str2Int.
            for (int k = 0; k < 11; k++)
            {
                cmbDemandCats.Items.Add(k.ToString());                
            }

            // The time lists have to be filled before ReadData, which selects items by stored
            // index.
            ModelWrapper.PopulateTimeCombo(cmbStartTime, false);
            ModelWrapper.PopulateTimeCombo(cmbEndTime, false);

            m_bOK = false;
            
            return ReadData();
        }

        private bool ReadData()
        {
            chkGeometry.Checked = m_pRegInfo.WaterCategaryVisible[0];
            chkHydraulic.Checked = m_pRegInfo.WaterCategaryVisible[1];
            chkQuality.Checked = m_pRegInfo.WaterCategaryVisible[2];
            chkSystemSafety.Checked = m_pRegInfo.WaterCategaryVisible[3];
            chkResilence.Checked = m_pRegInfo.WaterCategaryVisible[4];
            chkOutput.Checked = m_pRegInfo.WaterCategaryVisible[5];
            chkSummary.Checked = m_pRegInfo.WaterCategaryVisible[6];
            // Index 7 is neither read nor written here, so its stored value stays unchanged.
            chkMSX.Checked = m_pRegInfo.WaterCategaryVisible[8];
            chkSurge.Checked = m_pRegInfo.WaterCategaryVisible[9];

            chkDisplayUnit.Checked = m_pRegInfo.DisplayUnit;
            cmbDemandCats.Text = m_pRegInfo.DemandCats.ToString();

            chkSummaryRange.Checked = m_pRegInfo.SummaryRange;
            // A stored index is applied only if it falls inside the filled list; otherwise the
            // combo keeps its current selection.
            if (cmbStartTime.Items.Count > 0 && m_pRegInfo.SummaryStartTime < cmbStartTime.Items.Count) cmbStartTime.SelectedIndex = m_pRegInfo.SummaryStartTime;
            if (cmbEndTime.Items.Count > 0 && m_pRegInfo.SummaryEndTime < cmbEndTime.Items.Count) cmbEndTime.SelectedIndex = m_pRegInfo.SummaryEndTime;

            // Called directly because setting Checked raises CheckedChanged only when the value
            // actually changes.
            chkSummaryRange_CheckedChanged(null, null);

            return true;
        }

        private bool SaveData()
        {
            m_pRegInfo.WaterCategaryVisible[0] = chkGeometry.Checked;
            m_pRegInfo.WaterCategaryVisible[1] = chkHydraulic.Checked;
            m_pRegInfo.WaterCategaryVisible[2] = chkQuality.Checked;
            m_pRegInfo.WaterCategaryVisible[3] = chkSystemSafety.Checked;
            m_pRegInfo.WaterCategaryVisible[4] = chkResilence.Checked;
            m_pRegInfo.WaterCategaryVisible[5] = chkOutput.Checked;
            m_pRegInfo.WaterCategaryVisible[6] = chkSummary.Checked;
            m_pRegInfo.WaterCategaryVisible[8] = chkMSX.Checked;
            m_pRegInfo.WaterCategaryVisible[9] = chkSurge.Checked;

            m_pRegInfo.DisplayUnit = chkDisplayUnit.Checked;
            m_pRegInfo.DemandCats = StringHandling.Str2Int(cmbDemandCats.Text,0);

            m_pRegInfo.SummaryRange = chkSummaryRange.Checked;
            // Indices are saved even when the range is off, and SelectedIndex is -1 if nothing is
            // selected.
            m_pRegInfo.SummaryStartTime = cmbStartTime.SelectedIndex;
            m_pRegInfo.SummaryEndTime = cmbEndTime.SelectedIndex;

            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                Close();
            }    
        }

        private void chkSummaryRange_CheckedChanged(object sender, EventArgs e)
        {
            lblStartTime.Enabled = chkSummaryRange.Checked;
            cmbStartTime.Enabled = chkSummaryRange.Checked;
            lblEndTime.Enabled = chkSummaryRange.Checked;
            cmbEndTime.Enabled = chkSummaryRange.Checked;
        }

        private void btnRefrshSummary_Click(object sender, EventArgs e)
        {
            // Saving first makes the refresh use the values currently shown in the dialog.
            if (false == SaveData()) return;

            AssetModule.AssetModule.RefreshSummaryOutput();
        }
    }
}
#endregion
