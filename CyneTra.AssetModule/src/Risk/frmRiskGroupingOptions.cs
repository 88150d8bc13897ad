/*
 * Edits a RiskGroupInfo in a modal dialog. Init stores the object, fills the normalization list
 * according to the active asset type, fills the field list from the active asset layer, then
 * copies the stored values into the controls. OK writes the control values back into the same
 * object and sets m_bOK before closing. The weighting flag is read and written by property name
 * through reflection. Tooltips show the averaging formula for the current choices.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule.Risk
{
    internal partial class frmRiskGroupingOptions : Form
    {
        /// <summary>
        /// SaveData writes the dialog's values back into this object, so ReadData and SaveData both
        /// need it to be non-null.
        /// </summary>
        public RiskGroupInfo m_pDataInfo;
        /// <summary>
        /// Set true only after SaveData succeeds on OK. Cancel, or closing the window, leaves it
        /// false, which lets the caller tell the outcomes apart.
        /// </summary>
        public bool m_bOK = false;

        public frmRiskGroupingOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Await this before showing the form. It returns false when there is no active map view or
        /// no asset layer, and in that case the controls stay unfilled. The norm list is built
        /// first because ReadData selects from it.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> Init(RiskGroupInfo pDataInfo)
        {
            m_bOK = false;
            m_pDataInfo = pDataInfo;
            PopulateRiskNormMethodOptions(m_pDataInfo?.RiskNormMethod ?? GroupRiskNormMethod.NoNorm);
            if (!await PopulateFields())
                return false;
            return ReadData();
        }

        private async System.Threading.Tasks.Task<bool> PopulateFields()
        {
            if (MapView.Active == null)
                return false;

            cmbField.Items.Clear();
            FeatureLayer pLayer = AssetModule.GetActiveAssetLayer();
            if (pLayer is null)
            {
                ServiceModule.ShowMsg("Could not find active asset layer.", Core.Common.MessageCategory.Error, null);
                return false;
            }
            // Blank first item allows "no field" to be chosen. It is also the fallback value
            // passed to SelectComboItem in ReadData.
            cmbField.Items.Add("");
            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pLayer);
            if (oList != null && oList.Count > 0)
            {
                foreach (Field fld in oList)
                {
                    // Upper-casing makes the exclusion case-insensitive, so "Shape" and "ObjectId"
                    // are skipped. Other fields are added under their original names.
                    string sFieldName = fld.Name.ToUpper();
                    if (sFieldName != "SHAPE" && sFieldName != "OBJECTID")
                    {
                        cmbField.Items.Add(fld.Name);
                    }
                }
            }
            // This always holds, because the blank item was added above. So the blank entry starts
            // out selected.
            if (cmbField.Items.Count > 0)
                cmbField.SelectedIndex = 0;
            return true;
        }

        private bool ReadData()
        {
            // Every option other than ByValveLayerPoundID maps to the GIS field radio button.
            if (m_pDataInfo.GroupOption == RiskGroupOption.ByValveLayerPoundID)
                optPoundID.Checked = true;
            else
                optField.Checked = true;
            WinControl.SelectComboItem(cmbField, m_pDataInfo.GroupField, "");
            chkApplyRiskWeighting.Checked = GetApplyRiskWeighting();
            SelectRiskNormMethod(m_pDataInfo.RiskNormMethod);
            // Called directly because setting Checked raises no event when the value is unchanged.
            // This syncs the combo's enabled state.
            chkApplyRiskWeighting_CheckedChanged(null, null);
            UpdateRiskWeightingTooltip();
            txtSymSize.Text = m_pDataInfo.SymbolSize.ToString();
            return true;
        }

        private bool SaveData()
        {
            if (optPoundID.Checked)
                m_pDataInfo.GroupOption = RiskGroupOption.ByValveLayerPoundID;
            else
                m_pDataInfo.GroupOption = RiskGroupOption.ByGroupField;
            m_pDataInfo.GroupField = cmbField.Text;
            SetApplyRiskWeighting(chkApplyRiskWeighting.Checked);
            m_pDataInfo.RiskNormMethod = GetSelectedRiskNormMethod();
            // 5.0 is passed to Str2Dbl as its default value.
            m_pDataInfo.SymbolSize = StringHandling.Str2Dbl(txtSymSize.Text, 5.0);
            return true;
        }

        /// <summary>
        /// "Number of Assets" is always listed. "Length" is added only for pipe assets. The two
        /// customer options are added only for pipes in water projects, so a non-pipe asset gets a
        /// one-item list.
        /// </summary>
        private void PopulateRiskNormMethodOptions(GroupRiskNormMethod nSelectedMethod)
        {
            cmbNormMethod.Items.Clear();
            cmbNormMethod.Items.Add("Number of Assets");
            if (IsActivePipe())
                cmbNormMethod.Items.Add("Length");
            if (IsActivePipe() && IsWaterProject())
            {
                cmbNormMethod.Items.Add("Isolated Customers");
                cmbNormMethod.Items.Add("Low Pressure Customers");
            }
            cmbNormMethod.DropDownStyle = ComboBoxStyle.DropDownList;
            SelectRiskNormMethod(nSelectedMethod);
        }

        /// <summary>
        /// A method that is unavailable for the active asset shows as "Number of Assets". For
        /// example, a saved ByLength value with a non-pipe active asset selects index 0.
        /// </summary>
        private void SelectRiskNormMethod(GroupRiskNormMethod nSelectedMethod)
        {
            string sMethod = "Number of Assets";
            if (nSelectedMethod == GroupRiskNormMethod.ByLength && IsActivePipe())
                sMethod = "Length";
            else if (nSelectedMethod == GroupRiskNormMethod.ByIsolatedCustomers && IsActivePipe() && IsWaterProject())
                sMethod = "Isolated Customers";
            else if (nSelectedMethod == GroupRiskNormMethod.ByLowPressureCustomers && IsActivePipe() && IsWaterProject())
                sMethod = "Low Pressure Customers";

            int nIndex = cmbNormMethod.Items.IndexOf(sMethod);
            cmbNormMethod.SelectedIndex = nIndex >= 0 ? nIndex : 0;
        }

        /// <summary>
        /// Maps the combo text back to an enum value. "Number of Assets", or any text not allowed
        /// for the current asset, becomes NoNorm. A saved method can therefore change after a round
        /// trip if the active asset type differs.
        /// </summary>
        private GroupRiskNormMethod GetSelectedRiskNormMethod()
        {
            string sMethod = cmbNormMethod.Text;
            if (sMethod == "Length" && IsActivePipe())
                return GroupRiskNormMethod.ByLength;
            else if (sMethod == "Isolated Customers" && IsActivePipe() && IsWaterProject())
                return GroupRiskNormMethod.ByIsolatedCustomers;
            else if (sMethod == "Low Pressure Customers" && IsActivePipe() && IsWaterProject())
                return GroupRiskNormMethod.ByLowPressureCustomers;
            return GroupRiskNormMethod.NoNorm;
        }

        private bool IsActivePipe()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            return pRegInfo != null && pRegInfo.IsPipe(pRegInfo.GetActiveAssetType());
        }

        private bool IsWaterProject()
        {
            return AssetService.GetInstance()?.AssetRegInfo?.IsWater() ?? false;
        }

        /// <summary>
        /// okButton has no DialogResult, so closing goes through this handler. The Cancel button's
        /// DialogResult.Cancel closes the form without calling SaveData.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                Close();
            }
        }

        /// <summary>
        /// Both radio handlers apply the same rule: the field combo is enabled only when the GIS
        /// field option is checked.
        /// </summary>
        private void optField_CheckedChanged(object sender, EventArgs e)
        {
            cmbField.Enabled = optField.Checked;
        }

        private void optPoundID_CheckedChanged(object sender, EventArgs e)
        {
            cmbField.Enabled = optField.Checked;
        }

        private void chkApplyRiskWeighting_CheckedChanged(object sender, EventArgs e)
        {
            cmbNormMethod.Enabled = chkApplyRiskWeighting.Checked;
            UpdateRiskWeightingTooltip();
        }

        private void cmbNormMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateRiskWeightingTooltip();
        }

        /// <summary>
        /// The same text goes on both the checkbox and the combo. When weighting is unchecked, both
        /// show the plain-sum formula.
        /// </summary>
        private void UpdateRiskWeightingTooltip()
        {
            string sTooltip = chkApplyRiskWeighting.Checked
                ? GetRiskWeightingFormula()
                : "Risk Score = Sum(Risk Score in Group)";
            toolTip1.SetToolTip(chkApplyRiskWeighting, sTooltip);
            toolTip1.SetToolTip(cmbNormMethod, sTooltip);
        }

        /// <summary>
        /// Uses the same availability checks as GetSelectedRiskNormMethod. Any method not allowed
        /// for the active asset falls to the count-based formula.
        /// </summary>
        private string GetRiskWeightingFormula()
        {
            GroupRiskNormMethod nMethod = GetSelectedRiskNormMethod();
            switch (nMethod)
            {
                case GroupRiskNormMethod.ByLength:
                    return "Avg Risk Score = Sum(Risk Score * Asset Length / Total Asset Length)";
                case GroupRiskNormMethod.ByIsolatedCustomers:
                    return "Avg Risk Score = Sum(Risk Score * Isolated Customers / Total Isolated Customers)";
                case GroupRiskNormMethod.ByLowPressureCustomers:
                    return "Avg Risk Score = Sum(Risk Score * Low Pressure Customers / Total Low Pressure Customers)";
                default:
                    return "Avg Risk Score = Sum(Risk Score in Group) / Number of Assets in Group";
            }
        }

        /// <summary>
        /// The property is looked up by name at runtime. A null m_pDataInfo, a missing property, or
        /// a non-bool value all give true, so weighting defaults to on.
        /// </summary>
        private bool GetApplyRiskWeighting()
        {
            System.Reflection.PropertyInfo pPropertyInfo = m_pDataInfo?.GetType().GetProperty("ApplyRiskWeighting", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (pPropertyInfo == null)
                return true;
            object pValue = pPropertyInfo.GetValue(m_pDataInfo);
            return pValue is bool ? (bool)pValue : true;
        }

        /// <summary>
        /// Does nothing when m_pDataInfo is null or the property is missing or read-only. In those
        /// cases the checkbox state is discarded.
        /// </summary>
        private void SetApplyRiskWeighting(bool bValue)
        {
            System.Reflection.PropertyInfo pPropertyInfo = m_pDataInfo?.GetType().GetProperty("ApplyRiskWeighting", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (pPropertyInfo == null || !pPropertyInfo.CanWrite)
                return;
            pPropertyInfo.SetValue(m_pDataInfo, bValue);
        }
    }
}
