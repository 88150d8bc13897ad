/*
 * Dialog that edits a CalculateFieldInfo in place. Init stores the object and fills the controls
 * from it through ReadData; the OK button runs SaveData, which writes the operation and value
 * back, sets m_bOK and lets the form close only when it succeeds. Numeric fields offer five
 * operators, and the combo's index is cast to and from CalculateFieldOperation. Other fields get
 * only "=", with the combo disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    public partial class frmCalculateField : Form
    {
        private CalculateFieldInfo m_pCalculateFieldInfo = null;

        public frmCalculateField()
        {
            InitializeComponent();
        }
        public bool Init(CalculateFieldInfo pCalculateFieldInfo)
        {
            m_pCalculateFieldInfo = pCalculateFieldInfo;
            // Reset on every Init so a reused form does not report an earlier confirmation.
            m_bOK = false;

            return ReadData();
        }
        private void PopulateSystemValveLayerCombo()
        {
            if (MapView.Active == null) return;

            IEnumerable<FeatureLayer> layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
        }
        private bool ReadData()
        {

            if (m_pCalculateFieldInfo.IsNumaric)
            {
                cmbOperation.Items.Clear();
                cmbOperation.Items.Add("=");
                cmbOperation.Items.Add("+");
                cmbOperation.Items.Add("-");
                cmbOperation.Items.Add("X");
                cmbOperation.Items.Add("/");
                // The cast ties the combo order to the enum order. For example, an operation whose
                // enum value is 4 selects "/", the fifth item added above.
                cmbOperation.SelectedIndex = (int)m_pCalculateFieldInfo.FieldOperation;
            }
            else 
            {
                cmbOperation.Items.Clear();
                cmbOperation.Items.Add("=");
                cmbOperation.SelectedIndex = 0;
            }
            // Disabled for non-numeric fields, so their single "=" item (index 0) is what SaveData
            // stores.
            cmbOperation.Enabled = m_pCalculateFieldInfo.IsNumaric;

            txtValue.Text = m_pCalculateFieldInfo.CalculateValue.ToString();
            return true;
        }
        private bool SaveData()
        {          
            m_pCalculateFieldInfo.FieldOperation = (CalculateFieldOperation)cmbOperation.SelectedIndex;
            
            if (m_pCalculateFieldInfo.IsNumaric)
            {
                // Index 4 is "/" in the list built by ReadData. Blank or unparsable text converts
                // to the default 0, so it is rejected too and the dialog stays open.
                if (cmbOperation.SelectedIndex == 4)
                {
                    if (StringHandling.Str2Dbl(txtValue.Text, 0) == 0)
                    {
                        MessageBox.Show(this, "Value can not be 0 or empty.", "Calculate Field");
                        return false;
                    }
                }

                // Double fields store a double; other numeric fields store the parsed value
                // narrowed to float.
                if (m_pCalculateFieldInfo.IsDouble)
                    m_pCalculateFieldInfo.CalculateValue = StringHandling.Str2Dbl(txtValue.Text, 0);
                else
                    m_pCalculateFieldInfo.CalculateValue = (float)StringHandling.Str2Dbl(txtValue.Text, 0);
            }
            else {
                // Non-numeric fields keep the raw text, with no parsing.
                m_pCalculateFieldInfo.CalculateValue = txtValue.Text;
            }

            m_bOK = true;
            return true;
        }

        /// <summary>
        /// Becomes true only after SaveData succeeds. The Cancel button closes through its
        /// DialogResult without touching it, so callers check this flag after the dialog returns.
        /// </summary>
        public bool m_bOK = false;

        #region Event Handlers
        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
               // okButton has no DialogResult set, so the form is closed explicitly here.
               this.Close();
            }
        }
        #endregion
    }
}
