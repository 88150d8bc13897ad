/*
 * Dialog that edits the isolation settings stored on an AssetRegInfo. Init keeps the object and
 * fills the controls from it, first creating an empty IsolationInfo if none exists. OK writes the
 * two minimum values and the disconnect flag back, sets m_bOK and closes; Cancel closes without
 * writing. Both buttons carry DialogResult.Cancel, so callers must read m_bOK to tell them apart.
 */
using System;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    internal partial class frmIsolationOptions : Form
    {
        #region Members
        /// <summary>
        /// Set to true only after OK has saved the inputs.
        /// </summary>
        public bool m_bOK = false;

        private AssetRegInfo m_pRegInfo;

        #endregion

        #region Public Methods
        public frmIsolationOptions()
        {
            InitializeComponent();
        }


        public bool Init(AssetRegInfo pRegInfo)
        {
            m_pRegInfo = pRegInfo;
            return ReadData();
        }

        private bool ReadData()
        {
            if (m_pRegInfo.IsolationInfo == null)
                m_pRegInfo.IsolationInfo = new IsolationInfo();

            txtMinPressure.Text = m_pRegInfo.IsolationInfo.MinPressure.ToString();
            txtMinPressureChange.Text = m_pRegInfo.IsolationInfo.MinPressureChange.ToString();
            // Both unit labels show the model's current pressure unit, and the stored values are
            // displayed without conversion.
            PressureUnit pressureUnit = ModelWrapper.GetPressureUnit();
            lblPressureUnit.Text = pressureUnit.ToString();
            lblPressureChangeUnit.Text = pressureUnit.ToString();
            chkBlankDisconnect.Checked = m_pRegInfo.WaterBlankDisconnect;

            return true;
        }
        private bool SaveData()
        {
            // Text is parsed with Str2Dbl and narrowed to float when saved.
            m_pRegInfo.IsolationInfo.MinPressure = (float)StringHandling.Str2Dbl(txtMinPressure.Text);
            m_pRegInfo.IsolationInfo.MinPressureChange = (float)StringHandling.Str2Dbl(txtMinPressureChange.Text);
            m_pRegInfo.WaterBlankDisconnect = chkBlankDisconnect.Checked;

            return true;
        }
        #endregion

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                this.Close();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
