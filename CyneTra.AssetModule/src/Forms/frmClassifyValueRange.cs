#nullable disable
using CyneTra.Core.Risk;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Builds range classes for a classified item from a value range: the range from minimum
    /// to maximum is split into equal intervals, each class holding its upper breaker, a
    /// "&lt;=breaker" label and a score from 0 to 10 that rises (or falls) with the value. The
    /// classes replace m_pClassifyInfo.Classes on OK.
    /// </summary>
    public partial class frmClassifyValueRange : Form
    {
        public COFItemInfo m_pClassifyInfo = null;
        public bool m_bOK = false;

        public frmClassifyValueRange()
        {
            InitializeComponent();
        }

        public bool Init(COFItemInfo pClassifyInfo)
        {
            if (pClassifyInfo == null)
                return false;
            m_pClassifyInfo = pClassifyInfo;
            m_bOK = false;

            // The current range classes give the starting range.
            List<double> pBreakers = (pClassifyInfo.Classes ?? new List<ClassInfo>()).Select(p => p.Breaker).ToList();
            double rMax = pBreakers.Count > 0 ? pBreakers.Max() : 100;
            txtMin.Text = "0";
            txtMax.Text = rMax.ToString(CultureInfo.InvariantCulture);
            numClasses.Value = Math.Max(numClasses.Minimum, Math.Min(numClasses.Maximum, pBreakers.Count > 1 ? pBreakers.Count : 5));
            chkDescending.Checked = false;
            return true;
        }

        /// <summary>
        /// Equal-interval classes over (rMin, rMax]: with 0, 100 and 5 classes the breakers are
        /// 20, 40, 60, 80, 100 and the scores 2, 4, 6, 8, 10 (10, 8, 6, 4, 2 when descending).
        /// </summary>
        public static List<ClassInfo> CreateClasses(string sID, double rMin, double rMax, int nClass, bool bDescending)
        {
            List<ClassInfo> pClasses = new List<ClassInfo>();
            for (int i = 1; i <= nClass; i++)
            {
                double rBreaker = Math.Round(rMin + i * (rMax - rMin) / nClass, 6);
                int nStep = bDescending ? nClass - i + 1 : i;
                int nScore = Math.Min(10, nStep * 10 / nClass);
                pClasses.Add(new ClassInfo { ID = sID, SEQ = i, Breaker = rBreaker, Label = "<=" + rBreaker.ToString(CultureInfo.InvariantCulture), Score = nScore });
            }
            return pClasses;
        }

        private static bool ReadNumber(TextBox pBox, out double value)
        {
            return double.TryParse(pBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ||
                   double.TryParse(pBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (!ReadNumber(txtMin, out double rMin) || !ReadNumber(txtMax, out double rMax) || rMax <= rMin)
            {
                MessageBox.Show("Please enter a minimum smaller than the maximum.", Text);
                return;
            }

            m_pClassifyInfo.UniqueValue = false;
            m_pClassifyInfo.Classes = CreateClasses(m_pClassifyInfo.ID.ToString(), rMin, rMax, (int)numClasses.Value, chkDescending.Checked);
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
