/*
 * Shows a dialog for choosing which result set and field colour the asset map, stores the choice
 * in an AssetMapDisplayInfo and hands it to AssetModule to draw the map. Init must be called after
 * construction and before the form is shown. It loads the display settings, enables each
 * data-source radio button only when the asset service has results for it, then restores the saved
 * choices. Checking a radio button triggers ResetField, which rebuilds the field list. Create Map
 * runs SaveData to validate and copy the controls back into the settings, then awaits the map
 * creation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Contracts;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using TelraTec.Model;
using Unity;

namespace CyneTra.AssetModule
{
    internal partial class frmCreateAssetMap : Form
    {
        /// <summary>
        /// Display settings read by ReadData and written by SaveData; it stays null until Init
        /// runs, so both of those depend on Init having been called first.
        /// </summary>
        private AssetMapDisplayInfo m_pMapDisplayInfo;

        public frmCreateAssetMap()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when the service has no asset registry or a step fails. When the registry
        /// holds no display settings, a new instance is used, and it is not stored back on
        /// pAssetRegInfo. InitControls runs before ReadData so the buttons' enabled state is
        /// already set when saved values are restored.
        /// </summary>
        public bool Init()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;

            m_pMapDisplayInfo = pAssetRegInfo.AssetMapDisplayInfo;
            if (m_pMapDisplayInfo == null)
                m_pMapDisplayInfo = new AssetMapDisplayInfo();

            if (!InitControls())
                return false;

            return ReadData();
        }

        private bool InitControls()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;

            // Each source option is enabled only when the matching service call returns a
            // non-null, non-empty list.
            var riskResults = AssetService.GetInstance().GetRiskResults();
            optDataTypeRisk.Enabled = riskResults != null && riskResults.Count > 0;

            var rulResults = AssetService.GetInstance().GetRULResults();
            optDataTypeRUL.Enabled = rulResults != null && rulResults.Count > 0;

            // These four start disabled, and only the pipe or junction branches below can enable
            // them, so for any other active asset type they stay off.
            optDataTypeFailurePrediction.Enabled = false;
            optDataTypeLCCA.Enabled = false;
            optDataTypeRehab.Enabled = false;
            optDataTypeInspection.Enabled = false;

            var activeAssetType = pAssetRegInfo.GetActiveAssetType();
            if (activeAssetType == pAssetRegInfo.GetPipeAssetType())
            {
                var modelResult = AssetService.GetInstance().GetMLPredictionData(false);
                optDataTypeFailurePrediction.Enabled = modelResult != null && modelResult.Count > 0;

                List<LCCARehabPlan>? lccaRehabPlan = AssetService.GetInstance().GetLCCARehabPlanData(false);
                optDataTypeLCCA.Enabled = lccaRehabPlan != null && lccaRehabPlan.Count > 0;

                List<RehabPlan>? rehabPlans = AssetService.GetInstance().GetRehabPlans(pAssetRegInfo.GetPipeAssetType());
                optDataTypeRehab.Enabled = rehabPlans != null && rehabPlans.Count > 0;

                // Pipe inspection data is queried only when IsWater() is false; otherwise the
                // inspection option stays disabled.
                if (!pAssetRegInfo.IsWater())
                {
                    var inspections = AssetService.GetInstance().GetPipeInspectionData(true);
                    optDataTypeInspection.Enabled = inspections != null && inspections.Count > 0;
                }
            }
            else if (activeAssetType == pAssetRegInfo.GetJunctionAssetType())
            {
                if (!pAssetRegInfo.IsWater())
                {
                    var inspections = AssetService.GetInstance().GetManholeInspectionData(true);
                    optDataTypeInspection.Enabled = inspections != null && inspections.Count > 0;
                }
            }

            // The heat map option is available only when IsNode reports the active asset type as a
            // node.
            chkHeatMap.Enabled = pAssetRegInfo.IsNode(activeAssetType, false);

            return true;
        }

        private bool ReadData()
        {
            // Setting Checked to true raises that button's CheckedChanged, which runs ResetField
            // and fills cmbField before the field lookup below. A saved type can be checked here
            // even if its button is disabled, and SaveData rejects that case later. If DataType
            // matches no button, no button is checked and cmbField stays empty.
            optDataTypeInspection.Checked = (m_pMapDisplayInfo.DataType == AssetDataType.Inspection);
            optDataTypeRisk.Checked = (m_pMapDisplayInfo.DataType == AssetDataType.Risk);
            optDataTypeFailurePrediction.Checked = (m_pMapDisplayInfo.DataType == AssetDataType.FailurePrediction);
            optDataTypeLCCA.Checked = (m_pMapDisplayInfo.DataType == AssetDataType.LCCA);
            optDataTypeRehab.Checked = (m_pMapDisplayInfo.DataType == AssetDataType.Rehab);
            optDataTypeRUL.Checked = (m_pMapDisplayInfo.DataType == AssetDataType.RUL);

            if(String.IsNullOrEmpty(m_pMapDisplayInfo.Field))
            {
                if (cmbField.Items.Count > 0)
                    cmbField.SelectedIndex = 0;
            }
            else
            {
                // Starts at 1 to skip "No View", which ResetField always puts at index 0. Items
                // are compared with spaces removed, so an item "LOF2 (x)" matches a saved field
                // "LOF2(x)". If nothing matches, the selection ResetField made at index 0 is kept.
                for(int i = 1; i < cmbField.Items.Count; i++)
                {
                    string strField = cmbField.Items[i].ToString().Replace(" ", "");
                    if (strField == m_pMapDisplayInfo.Field)
                    {
                        cmbField.SelectedIndex = i;
                        break;
                    }
                }
            }

            chkLabel.Checked = m_pMapDisplayInfo.ShowLabel;
            // The decimal count is shown as plain text in the combo box.
            cmbDecimal.Text = m_pMapDisplayInfo.DecimalPlaces.ToString();
            chkHeatMap.Checked = m_pMapDisplayInfo.DisplayHeatMap;

            return true;
        }

        /// <summary>
        /// Each check shows an error message and returns false before anything is written to the
        /// settings. Only one data-type branch runs, and DataType is assigned inside it after its
        /// own check passes. If no button is checked, DataType keeps its previous value.
        /// </summary>
        private bool SaveData()
        {
            if (cmbField.Text == "No View" || String.IsNullOrEmpty(cmbField.Text))
            {
                ServiceModule.ShowMsg("No display field has been selected.", MessageCategory.Error);
                return false;
            }

            if (optDataTypeRisk.Checked)
            {
                // A checked but disabled button means ReadData restored a saved type whose results
                // are not currently available.
                if(!optDataTypeRisk.Enabled)
                {
                    ServiceModule.ShowMsg("Risk results are not availble.", MessageCategory.Error);
                    return false;
                }
                m_pMapDisplayInfo.DataType = AssetDataType.Risk;
            }
            else if (optDataTypeFailurePrediction.Checked)
            {
                if (!optDataTypeFailurePrediction.Enabled)
                {
                    ServiceModule.ShowMsg("Failure Prediction results are not availble.", MessageCategory.Error);
                    return false;
                }
                m_pMapDisplayInfo.DataType = AssetDataType.FailurePrediction;
            }
            else if (optDataTypeLCCA.Checked)
            {
                if (!optDataTypeLCCA.Enabled)
                {
                    ServiceModule.ShowMsg("LCCA results are not availble.", MessageCategory.Error);
                    return false;
                }
                m_pMapDisplayInfo.DataType = AssetDataType.LCCA;
            }
            else if (optDataTypeRehab.Checked)
            {
                if (!optDataTypeRehab.Enabled)
                {
                    ServiceModule.ShowMsg("Rehab results are not availble.", MessageCategory.Error);
                    return false;
                }
                m_pMapDisplayInfo.DataType = AssetDataType.Rehab;
            }
            else if (optDataTypeInspection.Checked)
            {
                if (!optDataTypeInspection.Enabled)
                {
                    ServiceModule.ShowMsg("Inspections are not availble.", MessageCategory.Error);
                    return false;
                }
                m_pMapDisplayInfo.DataType = AssetDataType.Inspection;
            }
            else if (optDataTypeRUL.Checked)
            {
                if (!optDataTypeRUL.Enabled)
                {
                    ServiceModule.ShowMsg("RUL results are not availble.", MessageCategory.Error);
                    return false;
                }
                m_pMapDisplayInfo.DataType = AssetDataType.RUL;
            }

            // Stores the combo text as displayed, spaces included, while ReadData compares items
            // with spaces removed.
            if (cmbField.Text == "No View")
            {
                m_pMapDisplayInfo.Field = "";
            }     
            else
            {
                m_pMapDisplayInfo.Field = cmbField.Text;
            }

            m_pMapDisplayInfo.ShowLabel = chkLabel.Checked;
            m_pMapDisplayInfo.DisplayHeatMap = chkHeatMap.Checked;
            return true;
        }

        /// <summary>
        /// Nothing is drawn unless SaveData succeeds. The wait cursor covers the awaited map
        /// creation, and the form stays responsive because the handler awaits instead of blocking.
        /// </summary>
        private async void btnCreateMap_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;
            UseWaitCursor = true;
            await AssetModule.CreateAssetMapDisplay(m_pMapDisplayInfo, true);
            UseWaitCursor = false;
        }

        /// <summary>
        /// Rebuilds cmbField from scratch, so repeated calls leave the same list. "No View" is
        /// always the first item, followed by the fields for the checked source, and index 0 is
        /// then selected. If no button is checked, the list holds only "No View". The method exits
        /// without touching the list when there is no asset registry.
        /// </summary>
        private void ResetField()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return;
            var activeAssetType = pAssetRegInfo.GetActiveAssetType();

            cmbField.Items.Clear();
            cmbField.Items.Add("No View");

            if (optDataTypeRisk.Checked)
            {
                cmbField.Items.Add("RiskScore");
                cmbField.Items.Add("NormalizedRisk");
                cmbField.Items.Add("LOF");
                cmbField.Items.Add("TotalLOF");
                cmbField.Items.Add("COF");
                cmbField.Items.Add("LOFLevel");
                cmbField.Items.Add("COFLevel");
                cmbField.Items.Add("RiskLevel");

                var pRiskInfo = AssetService.GetInstance().GetRiskInfo();
                if (pRiskInfo != null)
                {
                    if (pRiskInfo.LOFList != null && pRiskInfo.LOFList.Count > 0)
                    {
                        // Numbering is one-based over a zero-based list. A LOFList of two entries
                        // yields "LOF1 (first entry)" and "LOF2 (second entry)", and COF items are
                        // built the same way below.
                        for (int i = 1; i <= pRiskInfo.LOFList.Count; i++)
                        {
                            cmbField.Items.Add("LOF" + i.ToString() + " (" + pRiskInfo.LOFList[i - 1] + ")");
                        }
                    }

                    if (pRiskInfo.COFList != null && pRiskInfo.COFList.Count > 0)
                    {
                        for (int i = 1; i <= pRiskInfo.COFList.Count; i++)
                        {
                            cmbField.Items.Add("COF" + i.ToString() + " (" + pRiskInfo.COFList[i - 1] + ")");
                        }
                    }
                }
            }
            else if (optDataTypeFailurePrediction.Checked)
            {
                cmbField.Items.Add("Prediction");
                cmbField.Items.Add("Label");
                cmbField.Items.Add("Score");
            }
            else if (optDataTypeLCCA.Checked)
            {
                cmbField.Items.Add("ReplaceAge");
                cmbField.Items.Add("ReplaceYear");
                cmbField.Items.Add("MinOwnershipCost");
            }
            else if (optDataTypeRehab.Checked)
            {
                cmbField.Items.Add("Action");
                cmbField.Items.Add("Cost");
            }
            else if (optDataTypeInspection.Checked)
            {
                cmbField.Items.Add("PeakScore");
                cmbField.Items.Add("TotalScore");
                cmbField.Items.Add("MeanScore");

                cmbField.Items.Add("StructuralPeakScore");
                cmbField.Items.Add("StructuralTotalScore");
                cmbField.Items.Add("StructuralMeanScore");

                cmbField.Items.Add("OMPeakScore");
                cmbField.Items.Add("OMTotalScore");
                cmbField.Items.Add("OMMeanScore");

                cmbField.Items.Add("TotalCost");
                // Length_Surveyed is offered only for asset types that IsNode does not report as
                // nodes.
                if (!pAssetRegInfo.IsNode(activeAssetType, false))
                    cmbField.Items.Add("Length_Surveyed");
            }
            else if (optDataTypeRUL.Checked)
            {
                cmbField.Items.Add("RUL");
                cmbField.Items.Add("Expetancy");
                cmbField.Items.Add("Age");
                cmbField.Items.Add("LOF");
            }

            if (cmbField.Items.Count > 0)
                cmbField.SelectedIndex = 0;
        }

        /// <summary>
        /// All six radio handlers do the same thing. A switch raises CheckedChanged on both the
        /// button turning off and the one turning on, so ResetField can run twice, each time
        /// rebuilding from whichever button is checked at that moment.
        /// </summary>
        private void optDataTypeRisk_CheckedChanged(object sender, EventArgs e)
        {
            ResetField();
        }

        private void optDataTypeFailurePrediction_CheckedChanged(object sender, EventArgs e)
        {
            ResetField();
        }

        private void optDataTypeLCCA_CheckedChanged(object sender, EventArgs e)
        {
            ResetField();
        }

        private void optDataTypeRehab_CheckedChanged(object sender, EventArgs e)
        {
            ResetField();
        }

        private void optDataTypeInspection_CheckedChanged(object sender, EventArgs e)
        {
            ResetField();
        }

        private void optDataTypeRUL_CheckedChanged(object sender, EventArgs e)
        {
            ResetField();
        }

        private void btnClearSelection_Click(object sender, EventArgs e)
        {
#pragma warning disable CA1416
            GISTools.ClearSelection();
#pragma warning restore CA1416
        }

        /// <summary>
        /// The designer sets KeyPreview, so F1 reaches this handler even while a child control has
        /// focus, and it opens help for this form.
        /// </summary>
        private void frmCreateAssetMap_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
                AssetModule.ShowAssetHelp(this, 12);
        }
    }
}
