/*
 * Options dialog that edits a LiveModelInfo in place. Init loads the interval, stop-on-error and
 * hotstart settings into the controls. OK writes them back only after the interval is validated,
 * then sets m_bOK and closes.
 */
using DevExpress.XtraEditors;
using CyneTra.Core.Calibration;
using CyneTra.Core.Utl;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    internal partial class frmATLiveOptions : Form
    {
        /// <summary>
        /// Stays false unless OK has saved the data.
        /// </summary>
        public bool m_bOK = false;

        /// <summary>
        /// SaveData changes this object directly, so the caller's instance changes only after a
        /// validated OK.
        /// </summary>
        public LiveModelInfo m_pDataInfo;

        public frmATLiveOptions()
        {
            InitializeComponent();
        }

        public bool Init(LiveModelInfo? pDataInfo)
        {
            m_bOK = false;

            m_pDataInfo = pDataInfo;
            return ReadData();
        }

        private bool ReadData()
        {
            txtInterval.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            // The mask limits input to HH:mm:ss with hours 00 to 23, so the longest interval is
            // 23:59:59.
            txtInterval.Properties.Mask.EditMask = "(0[0-9]|1[0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9]";
            txtInterval.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtInterval.Text = "00:15:00";

            // LiveRunInterval holds seconds, since SaveData stores GetSeconds' result; here it is
            // shown as a time string.
            txtInterval.Text = ModelUtl.GetTime(m_pDataInfo.LiveRunInterval, true);

            chkStopOnError.Checked = m_pDataInfo.StopOnError;
            chkHotstartFile.Checked = m_pDataInfo.UseHotstartFile;

            return true;
        }

        private bool SaveData()
        {
            // An interval of 00:00:00 is rejected and the dialog stays open, while 00:15:00
            // passes.
            if (ModelUtl.GetSeconds(txtInterval.EditValue.ToString()) <= 0)
            {
                MessageBox.Show("Interval should be greater than 0.");
                return false;
            }

            m_pDataInfo.LiveRunInterval = ModelUtl.GetSeconds(txtInterval.EditValue.ToString());
            m_pDataInfo.StopOnError = chkStopOnError.Checked;
            m_pDataInfo.UseHotstartFile = chkHotstartFile.Checked;

            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                this.Close();
            }
        }
    }
}
