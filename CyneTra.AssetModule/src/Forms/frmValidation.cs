#nullable disable
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Sets up an attribute validation of the asset layer: which attribute is compared between
    /// connected assets and whether the order of the compared values matters. The choices are
    /// written to the ValidationInfo on OK; the caller then runs the validation.
    /// </summary>
    public partial class frmValidation : Form
    {
        ValidationInfo m_pValInfo = null;
        public bool m_bOK = false;

        public frmValidation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// bChooseType lets the user pick the kind of comparison; otherwise the caller's kind is
        /// kept.
        /// </summary>
        public async Task<bool> Init(ValidationInfo pValInfo, bool bChooseType)
        {
            if (pValInfo == null)
                return false;
            m_pValInfo = pValInfo;
            m_bOK = false;
            Text = string.IsNullOrEmpty(pValInfo.Title) ? "Validation" : pValInfo.Title;
            lblDescription.Text = pValInfo.Description ?? "";

            // The attributes of the asset layer are the ones that can be compared.
            FeatureLayer pLayer = AssetModule.GetAssetLayer(pValInfo.AssetType);
            string[] sFields = pLayer == null ? null : await LayerWrapper.GetGISFieldArray(pLayer, "", -1);
            cmbParameter.Items.Clear();
            foreach (string sField in sFields ?? new string[0])
                cmbParameter.Items.Add(sField);
            if (!string.IsNullOrEmpty(pValInfo.Parameter) && !cmbParameter.Items.Contains(pValInfo.Parameter))
                cmbParameter.Items.Insert(0, pValInfo.Parameter);
            cmbParameter.Text = pValInfo.Parameter ?? "";

            cmbType.Items.Clear();
            cmbType.Items.Add(ValidationType.DifferentAttribute);
            cmbType.Items.Add(ValidationType.IgnoreOrder);
            cmbType.SelectedItem = pValInfo.ValidationType == ValidationType.IgnoreOrder ? ValidationType.IgnoreOrder : ValidationType.DifferentAttribute;
            cmbType.Enabled = bChooseType;
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sParameter = (cmbParameter.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sParameter))
            {
                MessageBox.Show("Please choose the attribute to compare.", Text);
                return;
            }
            m_pValInfo.Parameter = sParameter;
            if (cmbType.SelectedItem is ValidationType nType)
                m_pValInfo.ValidationType = nType;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
