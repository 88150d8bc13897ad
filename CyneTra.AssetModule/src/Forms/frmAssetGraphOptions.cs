/*
 * Shows a graph's options object in text boxes, lists and check boxes, and writes the values back
 * only when OK passes validation. Init stores the object and flags, then calls ReadData to fill
 * the controls. okButton_Click parses the five numbers through ReadNumber, checks that the maximum
 * exceeds the minimum and that the interval is not negative, and then copies every value back.
 * Profile settings are written only in profile mode. Otherwise the asset count limit is written to
 * the project registration and saved at once.
 */
#nullable disable
using CyneTra.Application;
using CyneTra.Core.Info;
using System;
using System.Globalization;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Graph options: axis ranges, absolute values, legend label, time label and, for profile
    /// graphs, what the profile draws. The options object handed to Init is changed in place on
    /// OK; the caller reads it back, and reads m_bAbsoluteValue.
    /// </summary>
    public partial class frmAssetGraphOptions : Form
    {
        GraphOptionInfo m_pOptions = null;
        /// <summary>
        /// Chooses between the profile group and the asset count limit, both when the controls are
        /// shown and when the values are saved.
        /// </summary>
        bool m_bProfile = false;
        public bool m_bOK = false;
        public bool m_bAbsoluteValue = false;

        public frmAssetGraphOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// bProfile shows the profile choices instead of the asset count limit.
        /// </summary>
        public bool Init(GraphOptionInfo pOptions, bool bAbsoluteValue, bool bProfile = false)
        {
            if (pOptions == null)
                return false;
            m_pOptions = pOptions;
            m_bAbsoluteValue = bAbsoluteValue;
            m_bProfile = bProfile;
            m_bOK = false;
            return ReadData();
        }

        private bool ReadData()
        {
            // Numbers are shown in the invariant culture, so 1.5 is written with a point whatever
            // the regional settings are. ReadNumber tries that culture first when reading them
            // back.
            txtMax.Text = m_pOptions.Max.ToString(CultureInfo.InvariantCulture);
            txtMin.Text = m_pOptions.Min.ToString(CultureInfo.InvariantCulture);
            txtInterval.Text = m_pOptions.Interval.ToString(CultureInfo.InvariantCulture);
            txtMaxX.Text = m_pOptions.MaxX.ToString(CultureInfo.InvariantCulture);
            txtMinX.Text = m_pOptions.MinX.ToString(CultureInfo.InvariantCulture);
            chkAbsolute.Checked = m_bAbsoluteValue;

            cmbLegendLabel.Items.Clear();
            foreach (GraphLegendLabelField nField in Enum.GetValues(typeof(GraphLegendLabelField)))
                cmbLegendLabel.Items.Add(nField);
            // A null legend field shows as ID and a null time label as elapsed time. These
            // defaults reach the options object only when OK is pressed.
            cmbLegendLabel.SelectedItem = m_pOptions.LegendLabelField ?? GraphLegendLabelField.ID;

            cmbTimeLabel.Items.Clear();
            foreach (TimeLabelOption nLabel in Enum.GetValues(typeof(TimeLabelOption)))
                cmbTimeLabel.Items.Add(nLabel);
            cmbTimeLabel.SelectedItem = m_pOptions.TimeLabel ?? TimeLabelOption.ElapsedTime;
            // The option flags are nullable, so comparing with == true shows a null flag as
            // unchecked.
            chkSnapScada.Checked = m_pOptions.SnapScadaToOutputRange == true;

            // Without a registration from the asset service, the limit control is hidden and its
            // value is never written back.
            AssetRegInfo pRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            grpProfile.Visible = m_bProfile;
            lblMaxAsset.Visible = !m_bProfile && pRegInfo != null;
            numMaxAsset.Visible = !m_bProfile && pRegInfo != null;
            if (pRegInfo != null)
                numMaxAsset.Value = Math.Max(numMaxAsset.Minimum, Math.Min(numMaxAsset.Maximum, pRegInfo.GraphMaxAsset));

            chkGround.Checked = m_pOptions.ShowProfileGround == true;
            chkHglWaterDepth.Checked = m_pOptions.ShowProfileHglWaterDepth == true;
            chkDualDrainage.Checked = m_pOptions.ShowProfileDualDrainage == true;
            chkSurfaceWater.Checked = m_pOptions.ShowProfileSurfaceWater == true;
            chkDefects.Checked = m_pOptions.ShowProfileDefects == true;
            chkLabelDefects.Checked = m_pOptions.LabelProfileDefects == true;
            txtElevationLayer.Text = m_pOptions.ElevationLayer ?? "";
            return true;
        }

        /// <summary>
        /// Tries the invariant culture first, then the current one. Both 2.5 and, under a culture
        /// with a decimal comma, 2,5 are therefore accepted. NumberStyles.Float also allows
        /// exponents such as 1e3. On failure the method names the field, focuses its box and
        /// returns false.
        /// </summary>
        private static bool ReadNumber(TextBox pBox, string sName, out double value)
        {
            if (double.TryParse(pBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ||
                double.TryParse(pBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                return true;
            MessageBox.Show("Invalid value for " + sName + ".", "Graph Options");
            pBox.Focus();
            return false;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The || chain stops at the first bad number, so only one message appears and the
            // later boxes are not read. Returning here leaves the dialog open and the options
            // object unchanged.
            if (!ReadNumber(txtMax, "the maximum", out double dMax) || !ReadNumber(txtMin, "the minimum", out double dMin) ||
                !ReadNumber(txtInterval, "the interval", out double dInterval) ||
                !ReadNumber(txtMaxX, "the X maximum", out double dMaxX) || !ReadNumber(txtMinX, "the X minimum", out double dMinX))
                return;
            // Equal bounds are refused as well as reversed ones, while a zero interval is
            // accepted.
            if (dMax <= dMin)
            {
                MessageBox.Show("The maximum must be greater than the minimum.", "Graph Options");
                return;
            }
            if (dInterval < 0)
            {
                MessageBox.Show("The interval cannot be negative.", "Graph Options");
                return;
            }

            m_pOptions.Max = dMax;
            m_pOptions.Min = dMin;
            m_pOptions.Interval = dInterval;
            m_pOptions.MaxX = dMaxX;
            m_pOptions.MinX = dMinX;
            m_bAbsoluteValue = chkAbsolute.Checked;
            // The absolute flag is stored both in the options object and in m_bAbsoluteValue,
            // which the caller reads.
            m_pOptions.AbsoluteValues = m_bAbsoluteValue;
            if (cmbLegendLabel.SelectedItem is GraphLegendLabelField nLegend)
                m_pOptions.LegendLabelField = nLegend;
            if (cmbTimeLabel.SelectedItem is TimeLabelOption nTime)
                m_pOptions.TimeLabel = nTime;
            m_pOptions.SnapScadaToOutputRange = chkSnapScada.Checked;

            if (m_bProfile)
            {
                m_pOptions.ShowProfileGround = chkGround.Checked;
                m_pOptions.ShowProfileHglWaterDepth = chkHglWaterDepth.Checked;
                m_pOptions.ShowProfileDualDrainage = chkDualDrainage.Checked;
                m_pOptions.ShowProfileSurfaceWater = chkSurfaceWater.Checked;
                m_pOptions.ShowProfileDefects = chkDefects.Checked;
                m_pOptions.LabelProfileDefects = chkLabelDefects.Checked;
                // Blank text stores null rather than an empty name; any other text is trimmed.
                m_pOptions.ElevationLayer = string.IsNullOrWhiteSpace(txtElevationLayer.Text) ? null : txtElevationLayer.Text.Trim();
            }
            else
            {
                // The asset count limit is a project setting, saved with the registration.
                AssetRegInfo pRegInfo = AssetService.GetInstance()?.AssetRegInfo;
                // The registration is written only when the limit actually changed, so an
                // unchanged OK causes no save.
                if (pRegInfo != null && pRegInfo.GraphMaxAsset != (int)numMaxAsset.Value)
                {
                    pRegInfo.GraphMaxAsset = (int)numMaxAsset.Value;
                    AssetService.GetInstance().SaveAssetRegInfo();
                }
            }

            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
