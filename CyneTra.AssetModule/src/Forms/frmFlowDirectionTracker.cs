#nullable disable
using CyneTra.Editor.Water;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Water
{
    /// <summary>
    /// Flow direction tracking of a water scenario: whether the run tracks flow direction, and
    /// from which to which time step (-1: from the first, to the last). The settings are
    /// written to the value given to Init on OK, which is also m_pValue.
    /// </summary>
    public partial class frmFlowDirectionTracker : Form
    {
        public FlowDirectionTracker m_pValue = null;
        public bool m_bOK = false;

        public frmFlowDirectionTracker()
        {
            InitializeComponent();
        }

        public bool Init(FlowDirectionTracker pValue)
        {
            if (pValue == null)
                return false;
            m_pValue = pValue;
            m_bOK = false;
            chkTrack.Checked = pValue.TrackDirection;
            numStart.Value = Math.Max(numStart.Minimum, Math.Min(numStart.Maximum, pValue.StartTime));
            numEnd.Value = Math.Max(numEnd.Minimum, Math.Min(numEnd.Maximum, pValue.EndTime));
            chkTrack_CheckedChanged(null, EventArgs.Empty);
            return true;
        }

        private void chkTrack_CheckedChanged(object sender, EventArgs e)
        {
            numStart.Enabled = chkTrack.Checked;
            numEnd.Enabled = chkTrack.Checked;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            int nStart = (int)numStart.Value, nEnd = (int)numEnd.Value;
            if (chkTrack.Checked && nStart >= 0 && nEnd >= 0 && nEnd < nStart)
            {
                MessageBox.Show("The end time step can not be before the start time step.", Text);
                numEnd.Focus();
                return;
            }
            m_pValue.TrackDirection = chkTrack.Checked;
            m_pValue.StartTime = nStart;
            m_pValue.EndTime = nEnd;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
