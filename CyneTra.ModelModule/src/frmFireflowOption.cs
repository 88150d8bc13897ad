/*
 * Runs a fire flow options dialog that copies a FireflowOption object into controls, lets a user
 * or a semantic automation caller edit them, and writes them back only when validation passes.
 * Init must be awaited first: it fills the combos from the active map, the model units and the
 * saved selection files, then loads the option values while m_bInit holds back the hydrant layer
 * change handler. CheckStatus, SetHydrantLayerStatus and the lateral and extended-run handlers
 * keep dependent controls enabled or disabled. ReadSemanticState, SetSemanticValue(Async) and
 * InvokeSemanticCommandAsync reach the same controls by string ids. A background worker links each
 * hydrant to its nearest model pipe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using CyneTra.AssetModule;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using ArcGIS.Desktop.Mapping;

using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.Data;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Framework.Controls;
using CyneTra.Core.Common;
using System.Windows;
using CyneTra.AssetModule;
using System.Text.Json;
using System.ComponentModel;
using CyneTra.Editor;
using WFW = System.Windows.Forms;
namespace CyneTra.ModelModule
{
    public partial class frmFireflowOption : System.Windows.Forms.Form
    {
        /// <summary>
        /// The options object passed to Init. ReadDataAsync reads it, SaveData writes into it in
        /// place, and AssociateHydrants reads the saved hydrant settings from it rather than from
        /// the controls.
        /// </summary>
        FireflowOption m_pFireflowOption;
        /// <summary>
        /// Set true only after SaveData succeeds, either through the OK button or through
        /// CloseSemanticDialog(true). The caller reads it after the form closes to tell a save from
        /// a cancel.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// True while Init runs and briefly inside SetSemanticValueAsync. While it is set,
        /// cmbHydrantLayer_SelectedIndexChanged returns early, so the field combos are not rebuilt
        /// in the middle of a load.
        /// </summary>
        bool m_bInit = false;
        /// <summary>
        /// Only builds the controls. Init must be awaited before the form is used, because SaveData
        /// and AssociateHydrants read and write through m_pFireflowOption.
        /// </summary>
        public frmFireflowOption()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Order matters. InitControl fills the combos before ReadDataAsync selects saved values in
        /// them. m_bInit stays true across both steps, so selecting the saved hydrant layer does
        /// not start a second field reload. Returns false when either step reports failure.
        /// </summary>
        public async Task<bool> Init(FireflowOption pFireflowOption)
        {
            m_bInit = true;
            m_pFireflowOption = pFireflowOption;
            bool bOK = InitControl();
            if (bOK) bOK = await ReadDataAsync();
            m_bInit = false;
            return bOK;
        }
        /// <summary>
        /// Always returns true; Init uses the result only to decide whether to read data.
        /// </summary>
        bool InitControl()
        {
            // The numeric "p" mask shows the stored fraction as a percentage, for example 0.9 as
            // 90 percent. UseMaskAsDisplayFormat keeps that format when the editor is not focused.
            // The 0.9 text is only a starting value; ReadDataAsync overwrites it with Category1.
            txtCat1.Properties.Mask.EditMask = "p";
            txtCat1.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtCat1.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtCat1.Text = "0.9";
            txtCat2.Properties.Mask.EditMask = "p";
            txtCat2.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtCat2.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtCat2.Text = "0.8";
            txtCat3.Properties.Mask.EditMask = "p";
            txtCat3.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtCat3.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtCat3.Text = "0.7";
            txtCat4.Properties.Mask.EditMask = "p";
            txtCat4.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtCat4.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtCat4.Text = "0.6";
            // Category 5 gets the same mask and starting value, although the designer hides this
            // editor. ReadSemanticState derives the high-risk band from the poor value instead of
            // reading it.
            txtCat5.Properties.Mask.EditMask = "p";
            txtCat5.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            txtCat5.Properties.Mask.UseMaskAsDisplayFormat = true;
            txtCat5.Text = "0.5";

            // Unit labels follow the model's unit system: US units give ft/s, in and ft, otherwise
            // m/s, mm and m. The pressure and flow labels use the enum names, with flow
            // lowercased.
            bool bUnitUS = ModelWrapper.IsUSUnit(true);
            lblMaxVelocity.Text = bUnitUS ? "ft/s" : "m/s";
            lblLimitingVelocityUnit.Text = bUnitUS ? "ft/s" : "m/s";
            lblDiameterUnit.Text = bUnitUS ? "in" : "mm";
            lblLengthUnit.Text = bUnitUS ? "ft" : "m";

            PressureUnit pressureUnit = ModelWrapper.GetPressureUnit();
            FlowUnit flowUnit = ModelWrapper.GetFlowUnit();
            lblFlowUnit.Text = flowUnit.ToString().ToLower();
            lblMinPressure.Text = pressureUnit.ToString();
            lblMaxFlowMinPressure.Text = pressureUnit.ToString();
            lblLimitingPressureUnit.Text = pressureUnit.ToString();



            // Saved selections are listed by file name without extension. A null list adds
            // nothing, and entries with an empty name are skipped, so cmbSelection may stay empty.
            cmbSelection.Items.Clear();
            string [] fileList = CyneTra.Application.AssetService.GetInstance().GetSelectionFiles();
            if(fileList != null)
            {
                foreach(string sFile in fileList)
                {
                    string sName = System.IO.Path.GetFileNameWithoutExtension(sFile);
                    if(string.IsNullOrEmpty(sName)) continue;
                    cmbSelection.Items.Add(sName);
                }
            }
            // The time combo is filled here, before ReadDataAsync either picks its first entry or
            // writes the saved start time as text.
            ModelWrapper.PopulateTimeCombo(cmbTime, true);
            PopulateHydrantLayerCombo();
            PopulateHydrantLateralLayerCombo();
            PopulateElevationDataCombo();
            return true;
        }
        void PopulateElevationDataCombo()
        {
            // Without an active map view the combo keeps its designer state, and no elevation
            // layer can be chosen.
            if (MapView.Active == null) return;
            IEnumerable<RasterLayer> layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();
            cmbElevationData.Items.Clear();
            // A leading empty entry lets the user choose no elevation layer. Because of it the
            // count check always passes, and index 0, the empty entry, starts selected.
            cmbElevationData.Items.Add("");
            foreach (RasterLayer layer in layers)
            {
                cmbElevationData.Items.Add(layer.Name);
            }
            if (cmbElevationData.Items.Count > 0) cmbElevationData.SelectedIndex = 0;
        }
        void PopulateHydrantLayerCombo()
        {
            if (MapView.Active == null) return;
            // Only point feature layers are offered as hydrant candidates, in the map's flattened
            // layer order.
            IEnumerable<FeatureLayer> layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbHydrantLayer.Items.Clear();
            foreach (FeatureLayer featureLayer in layers)
            {
                if (featureLayer.ShapeType != esriGeometryType.esriGeometryPoint) continue;
                cmbHydrantLayer.Items.Add(featureLayer.Name);
                // Any point layer whose upper-cased name contains HYDRANT becomes the selection,
                // and a later match replaces an earlier one. For example, with layers Hydrants
                // then FireHydrant, FireHydrant ends up selected. No match leaves nothing
                // selected.
                if (featureLayer.Name.ToUpper() == "HYDRANTS" || featureLayer.Name.ToUpper() == "HYDRANT" || featureLayer.Name.ToUpper().IndexOf("HYDRANT") >= 0)
                {
                    cmbHydrantLayer.SelectedIndex = cmbHydrantLayer.Items.Count - 1;
                }
            }
        }
        void PopulateHydrantLateralLayerCombo()
        {
            if (MapView.Active == null) return;
            IEnumerable<FeatureLayer> layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbLateralLayer.Items.Clear();
            foreach (FeatureLayer featureLayer in layers)
            {
                // Only polyline layers qualify as laterals. A name of exactly LATERAL, or one
                // containing HYDRANTLAT, ignoring case, is preselected; the last such layer wins.
                if (featureLayer.ShapeType != esriGeometryType.esriGeometryPolyline) continue;
                cmbLateralLayer.Items.Add(featureLayer.Name);
                if (featureLayer.Name.ToUpper() == "LATERAL" || featureLayer.Name.ToUpper().IndexOf("HYDRANTLAT") >= 0)
                {
                    cmbLateralLayer.SelectedIndex = cmbLateralLayer.Items.Count - 1;
                }
            }
        }
        async Task ResetHydrantLayerControls()
        {
            // The three field combos are cleared first. A blank or unknown layer then leaves them
            // empty rather than still showing the previous layer's fields.
            cmbHydrantIDFld.Items.Clear();
            cmbHydrantPipeIDFld.Items.Clear();
            cmbHydrantLengthFld.Items.Clear();

            string sLayer = cmbHydrantLayer.Text;
            if (string.IsNullOrEmpty(sLayer)) return;
            // Takes the first feature layer with this name, searching nested layers as well.
            FeatureLayer featureLayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (featureLayer == null) return;

            // This is awaited, so selecting items in these combos must wait until the method
            // completes, as ReadDataAsync and SetSemanticValueAsync both do.
            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(featureLayer);

            // Each combo starts with an empty entry so that "no field" can be chosen, and
            // SelectComboText can match an empty request.
            cmbHydrantIDFld.Items.Add("");
            cmbHydrantPipeIDFld.Items.Add("");
            cmbHydrantLengthFld.Items.Add("");
            foreach (Field fld in oList)
            {
                // String fields are offered as hydrant ID and pipe ID fields. Integer, Double and
                // Single fields are offered only as the lateral length. Fields of any other type
                // appear in no combo.
                if(fld.FieldType == FieldType.String)
                {
                    cmbHydrantIDFld.Items.Add(fld.Name);
                    cmbHydrantPipeIDFld.Items.Add(fld.Name);
                }
                else if(fld.FieldType == FieldType.Integer || fld.FieldType == FieldType.Double || fld.FieldType == FieldType.Single) 
                {
                    cmbHydrantLengthFld.Items.Add(fld.Name);
                }
            }
        }
        /// <summary>
        /// Copies every option into its control. Where a handler or a combo's contents depend on an
        /// earlier value, the order of these steps matters.
        /// </summary>
        async Task<bool> ReadDataAsync()
        {
            // Numbers are shown through ToString with the current culture, and SaveData reads them
            // back through Str2Dbl.
            txtDemand.Text = m_pFireflowOption.DefaultDemand.ToString();
            chkCalculateResidualPressure.Checked = m_pFireflowOption.CalResPress;
            chkCalculateAvailableFlow.Checked = m_pFireflowOption.CalAvaiFlow;
            chkCalculateMaxFireflow.Checked = m_pFireflowOption.CalMaxFlow;
            txtMinPressure.Text = m_pFireflowOption.MinPressure.ToString();
            txtMaxFlowMinPressure.Text = m_pFireflowOption.MaxFlowMinPressure.ToString();

            txtCat1.Text = m_pFireflowOption.Category1.ToString();
            txtCat2.Text = m_pFireflowOption.Category2.ToString();
            txtCat3.Text = m_pFireflowOption.Category3.ToString();
            txtCat4.Text = m_pFireflowOption.Category4.ToString();
            txtCat5.Text = m_pFireflowOption.Category5.ToString();

            // Exactly one constraint radio is checked; ApplyMaxVelocity false selects minimum
            // pressure.
            if (m_pFireflowOption.ApplyMaxVelocity) optMaxVelocity.Checked = true;
            else optMinPressure.Checked = true;
            txtMaxVelocity.Text = m_pFireflowOption.MaxVelocity.ToString();
            txtLimitingVelocity.Text = m_pFireflowOption.LimitingVelocity.ToString();
            txtLimitingPressure.Text = m_pFireflowOption.LimitingPressure.ToString();
            chkDualConstraints.Checked = m_pFireflowOption.DualConstraints;

            chkApplySavedSelection.Checked = m_pFireflowOption.ApplySelection;
            WinControl.SelectComboItem(cmbSelection, m_pFireflowOption.SavedSelectionID);
            chkApplyLateral.Checked = m_pFireflowOption.ApplyLateral;
            txtDiameter.Text = m_pFireflowOption.Diameter.ToString();
            txtLength.Text = m_pFireflowOption.Length.ToString();
            txtRughness.Text = m_pFireflowOption.Roughness.ToString();
            txtLoss.Text = m_pFireflowOption.Loss.ToString();
            // Called directly because setting Checked raises CheckedChanged only when the value
            // changes. An unchanged false would otherwise leave the lateral inputs in their
            // designer state, which is enabled.
            chkApplyLateral_CheckedChanged(null, null);

            // An empty saved start time falls back to the first time entry, or to the text 00:00
            // when the combo has no items.
            if (string.IsNullOrEmpty(m_pFireflowOption.StartTime))
            {
                if (cmbTime.Items.Count > 0) cmbTime.SelectedIndex = 0;
                else cmbTime.Text = "00:00";
            }
            else
            {
                cmbTime.Text = m_pFireflowOption.StartTime;
            }
            
            chkExtend.Checked = m_pFireflowOption.ExtendRun;
            txtDuration.Text = m_pFireflowOption.Duration.ToString();
            chkMinResPressure.Checked = m_pFireflowOption.ReportMinResidual;
            // Same reason as the lateral call: this forces the extended-run enable state even when
            // ExtendRun matches the checkbox's current value.
            chkExtend_CheckedChanged(null, null);

            // Both radios are assigned. A target that is neither JUNCTION nor HYDRANT leaves both
            // unchecked, and SaveData would then store JUNCTION.
            optTargetJunction.Checked = (m_pFireflowOption.FireflowTarget == FireflowTarget.JUNCTION);
            optTargetHydrant.Checked = (m_pFireflowOption.FireflowTarget == FireflowTarget.HYDRANT);
            // The layer is selected while m_bInit is true, so the change handler does nothing. The
            // awaited reset then rebuilds the field combos before the saved field names are
            // selected in them.
            WinControl.SelectComboItem(cmbHydrantLayer, m_pFireflowOption.HydrantLayer);
            await ResetHydrantLayerControls();
            WinControl.SelectComboItem(cmbHydrantIDFld, m_pFireflowOption.HydrantIDFld);
            WinControl.SelectComboItem(cmbHydrantPipeIDFld, m_pFireflowOption.HydrantPipeIDFld);
            txtHydrantDistance.Text = m_pFireflowOption.HydrantDistance.ToString();
            WinControl.SelectComboItem(cmbHydrantLengthFld, m_pFireflowOption.HydrantLatLenFld);
            // Any connect method other than LAT_LAYER selects the pipe ID field option.
            if (m_pFireflowOption.HydrantConnectMethod == HydrantConnectMethod.LAT_LAYER) optHydrantLatLayer.Checked = true;
            else optHydrantPipeID.Checked = true;
            // An empty saved lateral layer keeps the name-based preselection made by
            // PopulateHydrantLateralLayerCombo.
            if(!string.IsNullOrEmpty(m_pFireflowOption.HydrantLatLayer)) 
                WinControl.SelectComboItem(cmbLateralLayer, m_pFireflowOption.HydrantLatLayer);

            // The elevation layer is read from and saved to AssetRegInfo, not m_pFireflowOption.
            // An empty value there keeps the empty entry selected.
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if(!string.IsNullOrEmpty(pRegInfo.ElevationLayer)) WinControl.SelectComboItem(cmbElevationData, pRegInfo.ElevationLayer);
            return true;
        }
        /// <summary>
        /// Validates, then copies every control into m_pFireflowOption and the elevation layer into
        /// AssetRegInfo. It returns false only for the computation rule checked first.
        /// </summary>
        bool SaveData()
        {
            // At least one of extended run, available flow or residual pressure must be on. With
            // all three cleared, a message is shown, nothing is written and the dialog stays open.
            // The check runs before any write, so a rejected save leaves m_pFireflowOption
            // untouched.
            if(!chkExtend.Checked && !chkCalculateAvailableFlow.Checked && !chkCalculateResidualPressure.Checked)
            {
                WFW.MessageBox.Show(this, "You can not turn off both residual pressure and available computing options.", "Fire Flow Options");
                return false;
            }
            // Text is parsed with Str2Dbl and narrowed to float for the pressure, demand and
            // velocity properties. The lateral, duration and distance values stay double.
            m_pFireflowOption.MinPressure = (float)StringHandling.Str2Dbl(txtMinPressure.Text);
            m_pFireflowOption.MaxFlowMinPressure = (float)StringHandling.Str2Dbl(txtMaxFlowMinPressure.Text);
            m_pFireflowOption.DefaultDemand = (float)StringHandling.Str2Dbl(txtDemand.Text);

            m_pFireflowOption.CalResPress = chkCalculateResidualPressure.Checked;
            m_pFireflowOption.CalAvaiFlow = chkCalculateAvailableFlow.Checked;
            m_pFireflowOption.CalMaxFlow = chkCalculateMaxFireflow.Checked;

            // Category text is parsed by the semantic input helper, which also receives each
            // band's element id.
            m_pFireflowOption.Category1 = FireFlowOptionsSemanticInput.Percentage(txtCat1.Text, "excellentCategory");
            m_pFireflowOption.Category2 = FireFlowOptionsSemanticInput.Percentage(txtCat2.Text, "goodCategory");
            m_pFireflowOption.Category3 = FireFlowOptionsSemanticInput.Percentage(txtCat3.Text, "fairCategory");
            m_pFireflowOption.Category4 = FireFlowOptionsSemanticInput.Percentage(txtCat4.Text, "poorCategory");
            m_pFireflowOption.Category5 = FireFlowOptionsSemanticInput.Percentage(txtCat5.Text, "highRiskCategory");

            m_pFireflowOption.ApplyMaxVelocity = optMaxVelocity.Checked;
            m_pFireflowOption.MaxVelocity = (float)StringHandling.Str2Dbl(txtMaxVelocity.Text);
            m_pFireflowOption.LimitingVelocity = (float)StringHandling.Str2Dbl(txtLimitingVelocity.Text);
            m_pFireflowOption.LimitingPressure = (float)StringHandling.Str2Dbl(txtLimitingPressure.Text);
            m_pFireflowOption.DualConstraints = chkDualConstraints.Checked;

            m_pFireflowOption.ApplySelection = chkApplySavedSelection.Checked;
            // The saved selection is stored as the combo's text, so a typed name that is not in
            // the list is kept as it is.
            m_pFireflowOption.SavedSelectionID = cmbSelection.Text;
            m_pFireflowOption.ApplyLateral = chkApplyLateral.Checked;
            m_pFireflowOption.Diameter = StringHandling.Str2Dbl(txtDiameter.Text);
            m_pFireflowOption.Length = StringHandling.Str2Dbl(txtLength.Text);
            m_pFireflowOption.Roughness = StringHandling.Str2Dbl(txtRughness.Text);
            m_pFireflowOption.Loss = StringHandling.Str2Dbl(txtLoss.Text);

            m_pFireflowOption.StartTime = cmbTime.Text;
            m_pFireflowOption.ExtendRun = chkExtend.Checked;
            m_pFireflowOption.Duration = StringHandling.Str2Dbl(txtDuration.Text);
            m_pFireflowOption.ReportMinResidual = chkMinResPressure.Checked;

            // HYDRANT is stored only when its radio is checked. Every other state, including
            // neither radio checked, saves JUNCTION.
            m_pFireflowOption.FireflowTarget = optTargetHydrant.Checked? FireflowTarget.HYDRANT:FireflowTarget.JUNCTION; 
            m_pFireflowOption.HydrantLayer = cmbHydrantLayer.Text;
            m_pFireflowOption.HydrantIDFld = cmbHydrantIDFld.Text;
            m_pFireflowOption.HydrantPipeIDFld = cmbHydrantPipeIDFld.Text;
            m_pFireflowOption.HydrantDistance = StringHandling.Str2Dbl(txtHydrantDistance.Text);
            m_pFireflowOption.HydrantLatLenFld = cmbHydrantLengthFld.Text;
            // LAT_LAYER is stored only when its radio is checked, otherwise PIPE_ID_FLD. All
            // hydrant settings are saved whatever the target, so a junction run still keeps the
            // last hydrant setup.
            m_pFireflowOption.HydrantConnectMethod = optHydrantLatLayer.Checked ? HydrantConnectMethod.LAT_LAYER : HydrantConnectMethod.PIPE_ID_FLD;
            m_pFireflowOption.HydrantLatLayer = cmbLateralLayer.Text;

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // This write goes straight into the registration info object returned by the asset
            // service, not into m_pFireflowOption.
            pRegInfo.ElevationLayer = cmbElevationData.Text;

            return true;
        }
        /// <summary>
        /// The form stays open when SaveData rejects the options. m_bOK is set before Close so the
        /// caller sees it once the dialog returns.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if(SaveData())
            {
                m_bOK = true;
                Close();
            }
        }

        /// <summary>
        /// Closes without saving. m_bOK keeps its current value, which is false unless an earlier
        /// save set it.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds a snapshot of what the controls currently show, parsed the same way SaveData
        /// parses them, without touching m_pFireflowOption. Combo contents and the fixed option
        /// lists go with the values, so a caller can see which strings the setters accept.
        /// </summary>
        public FireFlowOptionsSemanticState ReadSemanticState()
        {
            // Parsed once and reused. PoorCategory gets the number, and HighRiskCategory becomes
            // text built from it: if Percentage returns 0.6, the high-risk value is "below 0.6".
            // txtCat5 is not read.
            double poorCategory = FireFlowOptionsSemanticInput.Percentage(
                txtCat4.Text,
                "poorCategory");
            FireFlowOptionsSemanticState state =
                new FireFlowOptionsSemanticState();
            state.Title = Text;
            // A tab page that GetTabId does not recognise yields an empty id.
            state.ActiveTab = GetTabId(tabControl1.SelectedTab);
            state.DefaultFireFlowDemand =
                StringHandling.Str2Dbl(txtDemand.Text);
            state.EpsStartTime = cmbTime.Text;
            state.ExtendedFireFlowDurationEnabled =
                chkExtend.Checked;
            state.ExtendedFireFlowDurationHours =
                StringHandling.Str2Dbl(txtDuration.Text);
            state.ReportMinimumResidualPressure =
                chkMinResPressure.Checked;
            state.ComputeResidualPressure =
                chkCalculateResidualPressure.Checked;
            state.ComputeAvailableFireFlow =
                chkCalculateAvailableFlow.Checked;
            state.AvailableFireFlowMinimumPressure =
                StringHandling.Str2Dbl(txtMinPressure.Text);
            state.ComputeMaximumFireFlow =
                chkCalculateMaxFireflow.Checked;
            state.MaximumFireFlowConstraintMode =
                GetMaximumFireFlowConstraintMode();
            state.MaximumFireFlowMinimumPressure =
                StringHandling.Str2Dbl(txtMaxFlowMinPressure.Text);
            state.LimitingVelocity =
                StringHandling.Str2Dbl(txtLimitingVelocity.Text);
            state.MaximumVelocity =
                StringHandling.Str2Dbl(txtMaxVelocity.Text);
            state.LimitingPressure =
                StringHandling.Str2Dbl(txtLimitingPressure.Text);
            state.DualConstraints =
                chkDualConstraints.Checked;
            state.ApplySavedSelection =
                chkApplySavedSelection.Checked;
            state.SavedSelection = cmbSelection.Text;
            state.ExcellentCategory =
                FireFlowOptionsSemanticInput.Percentage(
                    txtCat1.Text,
                    "excellentCategory");
            state.GoodCategory =
                FireFlowOptionsSemanticInput.Percentage(
                    txtCat2.Text,
                    "goodCategory");
            state.FairCategory =
                FireFlowOptionsSemanticInput.Percentage(
                    txtCat3.Text,
                    "fairCategory");
            state.PoorCategory = poorCategory;
            state.HighRiskCategory = "below " + poorCategory.ToString();
            state.CategoryEvaluationNote =
                txtDescription.Text;
            state.AnalysisTarget =
                GetAnalysisTarget();
            state.HydrantLayer = cmbHydrantLayer.Text;
            state.HydrantIdField = cmbHydrantIDFld.Text;
            state.HydrantConnectivityMode =
                GetHydrantConnectivityMode();
            state.AssociatedPipeIdField =
                cmbHydrantPipeIDFld.Text;
            state.SearchDistance =
                StringHandling.Str2Dbl(
                    txtHydrantDistance.Text);
            state.HydrantLateralLengthField =
                cmbHydrantLengthFld.Text;
            state.ConnectedLateralLayer =
                cmbLateralLayer.Text;
            state.HydrantElevationLayer =
                cmbElevationData.Text;
            state.IncludeHydrantLateralLoss =
                chkApplyLateral.Checked;
            state.LateralDiameter =
                StringHandling.Str2Dbl(txtDiameter.Text);
            state.DefaultLateralLength =
                StringHandling.Str2Dbl(txtLength.Text);
            state.LateralRoughness =
                StringHandling.Str2Dbl(txtRughness.Text);
            state.LateralMinorLoss =
                StringHandling.Str2Dbl(txtLoss.Text);
            // These lists match the ids returned by GetTabId, GetMaximumFireFlowConstraintMode,
            // GetAnalysisTarget and GetHydrantConnectivityMode. Their setters accept the same ids,
            // ignoring case.
            state.TabOptions = new string[]
            {
                "settings", "categories", "advanced"
            };
            state.MaximumFireFlowConstraintModeOptions =
                new string[]
                {
                    "minimumPressure",
                    "maximumVelocity"
                };
            state.AnalysisTargetOptions = new string[]
            {
                "junctions",
                "hydrants"
            };
            state.HydrantConnectivityModeOptions =
                new string[]
                {
                    "associatedPipeIdField",
                    "connectedLateralLayer"
                };
            // Options are the combos' current item texts. The field options therefore reflect the
            // last ResetHydrantLayerControls run and include its leading empty entry.
            state.SavedSelectionOptions =
                GetComboOptions(cmbSelection);
            state.EpsStartTimeOptions =
                GetComboOptions(cmbTime);
            state.HydrantLayerOptions =
                GetComboOptions(cmbHydrantLayer);
            state.HydrantIdFieldOptions =
                GetComboOptions(cmbHydrantIDFld);
            state.AssociatedPipeIdFieldOptions =
                GetComboOptions(cmbHydrantPipeIDFld);
            state.HydrantLateralLengthFieldOptions =
                GetComboOptions(cmbHydrantLengthFld);
            state.ConnectedLateralLayerOptions =
                GetComboOptions(cmbLateralLayer);
            state.HydrantElevationLayerOptions =
                GetComboOptions(cmbElevationData);

            return state;
        }
        /// <summary>
        /// Applies one value to the control behind a semantic id. A null value becomes an empty
        /// string for text and combo targets, and booleans go through the helper. Text fields
        /// accept any string here; parsing happens later in SaveData or ReadSemanticState.
        /// </summary>
        public void SetSemanticValue(
            string elementId,
            object value)
        {
            switch (elementId)
            {
                // Read-only ids throw the helper's read-only error rather than silently doing
                // nothing.
                case "title":
                    throw FireFlowOptionsSemanticInput.ReadOnly(
                        elementId,
                        "Fire Flow Options element " +
                        "'title' is read-only.");
                case "activeTab":
                    SelectTab(value?.ToString() ?? "");
                    break;
                case "defaultFireFlowDemand":
                    txtDemand.Text =
                        value?.ToString() ?? "";
                    break;
                case "epsStartTime":
                    SelectComboText(
                        cmbTime,
                        value?.ToString() ?? "");
                    break;
                case "extendedFireFlowDurationEnabled":
                    // The handler is invoked by hand because CheckedChanged does not fire when the
                    // new value equals the old one. The call keeps dependent enable states in step
                    // either way; the other toggles below follow the same pattern.
                    chkExtend.Checked =
                        FireFlowOptionsSemanticInput.Boolean(
                            value);
                    chkExtend_CheckedChanged(
                        chkExtend,
                        EventArgs.Empty);
                    break;
                case "extendedFireFlowDurationHours":
                    txtDuration.Text =
                        value?.ToString() ?? "";
                    break;
                // This checkbox has no dependent controls, so no refresh follows.
                case "reportMinimumResidualPressure":
                    chkMinResPressure.Checked =
                        FireFlowOptionsSemanticInput.Boolean(
                            value);
                    break;
                case "computeResidualPressure":
                    chkCalculateResidualPressure.Checked =
                        FireFlowOptionsSemanticInput.Boolean(
                            value);
                    // No handler is wired to this checkbox, so CheckStatus is called directly to
                    // refresh the dependent states.
                    CheckStatus();
                    break;
                case "computeAvailableFireFlow":
                    chkCalculateAvailableFlow.Checked =
                        FireFlowOptionsSemanticInput.Boolean(
                            value);
                    chkCalculateAvailableFlow_CheckedChanged(
                        chkCalculateAvailableFlow,
                        EventArgs.Empty);
                    break;
                case "availableFireFlowMinimumPressure":
                    txtMinPressure.Text =
                        value?.ToString() ?? "";
                    break;
                case "computeMaximumFireFlow":
                    chkCalculateMaxFireflow.Checked =
                        FireFlowOptionsSemanticInput.Boolean(
                            value);
                    chkCalculateMaxFireflow_CheckedChanged(
                        chkCalculateMaxFireflow,
                        EventArgs.Empty);
                    break;
                case "maximumFireFlowConstraintMode":
                    // An unknown mode string throws from the setter and leaves the radios
                    // unchanged.
                    SetMaximumFireFlowConstraintMode(
                        value?.ToString() ?? "");
                    break;
                case "maximumFireFlowMinimumPressure":
                    txtMaxFlowMinPressure.Text =
                        value?.ToString() ?? "";
                    break;
                case "limitingVelocity":
                    txtLimitingVelocity.Text =
                        value?.ToString() ?? "";
                    break;
                case "maximumVelocity":
                    txtMaxVelocity.Text =
                        value?.ToString() ?? "";
                    break;
                case "limitingPressure":
                    txtLimitingPressure.Text =
                        value?.ToString() ?? "";
                    break;
                case "dualConstraints":
                    chkDualConstraints.Checked =
                        FireFlowOptionsSemanticInput.Boolean(
                            value);
                    break;
                case "applySavedSelection":
                    chkApplySavedSelection.Checked =
                        FireFlowOptionsSemanticInput.Boolean(
                            value);
                    chkApplySavedSelection_CheckedChanged(
                        chkApplySavedSelection,
                        EventArgs.Empty);
                    break;
                case "savedSelection":
                    SelectComboText(
                        cmbSelection,
                        value?.ToString() ?? "");
                    break;
                case "excellentCategory":
                    txtCat1.Text =
                        value?.ToString() ?? "";
                    break;
                case "goodCategory":
                    txtCat2.Text =
                        value?.ToString() ?? "";
                    break;
                case "fairCategory":
                    txtCat3.Text =
                        value?.ToString() ?? "";
                    break;
                case "poorCategory":
                    txtCat4.Text =
                        value?.ToString() ?? "";
                    break;
                // The high-risk band is derived from the poor value in ReadSemanticState, so it
                // cannot be set on its own.
                case "highRiskCategory":
                    throw FireFlowOptionsSemanticInput.ReadOnly(
                        elementId,
                        "Fire Flow Options element " +
                        "'highRiskCategory' is read-only.");
                case "categoryEvaluationNote":
                    throw FireFlowOptionsSemanticInput.ReadOnly(
                        elementId,
                        "Fire Flow Options element " +
                        "'categoryEvaluationNote' is read-only.");
                case "analysisTarget":
                    SetAnalysisTarget(
                        value?.ToString() ?? "");
                    break;
                // On this synchronous path, selecting a layer raises SelectedIndexChanged, whose
                // async handler reloads the field combos without being awaited.
                // SetSemanticValueAsync awaits that reload instead.
                case "hydrantLayer":
                    SelectComboText(
                        cmbHydrantLayer,
                        value?.ToString() ?? "");
                    break;
                case "hydrantIdField":
                    SelectComboText(
                        cmbHydrantIDFld,
                        value?.ToString() ?? "");
                    break;
                case "hydrantConnectivityMode":
                    SetHydrantConnectivityMode(
                        value?.ToString() ?? "");
                    break;
                case "associatedPipeIdField":
                    SelectComboText(
                        cmbHydrantPipeIDFld,
                        value?.ToString() ?? "");
                    break;
                case "searchDistance":
                    txtHydrantDistance.Text =
                        value?.ToString() ?? "";
                    break;
                case "hydrantLateralLengthField":
                    SelectComboText(
                        cmbHydrantLengthFld,
                        value?.ToString() ?? "");
                    break;
                case "connectedLateralLayer":
                    SelectComboText(
                        cmbLateralLayer,
                        value?.ToString() ?? "");
                    break;
                case "hydrantElevationLayer":
                    SelectComboText(
                        cmbElevationData,
                        value?.ToString() ?? "");
                    break;
                case "includeHydrantLateralLoss":
                    chkApplyLateral.Checked =
                        FireFlowOptionsSemanticInput.Boolean(
                            value);
                    chkApplyLateral_CheckedChanged(
                        chkApplyLateral,
                        EventArgs.Empty);
                    break;
                case "lateralDiameter":
                    txtDiameter.Text =
                        value?.ToString() ?? "";
                    break;
                case "defaultLateralLength":
                    txtLength.Text =
                        value?.ToString() ?? "";
                    break;
                case "lateralRoughness":
                    txtRughness.Text =
                        value?.ToString() ?? "";
                    break;
                case "lateralMinorLoss":
                    txtLoss.Text =
                        value?.ToString() ?? "";
                    break;
                // Unknown ids throw. The last argument is false here, whereas
                // InvokeSemanticCommandAsync passes true for unknown commands.
                default:
                    throw FireFlowOptionsSemanticInput.Unknown(
                        elementId,
                        "Unsupported Fire Flow Options " +
                        "element '" +
                        elementId + "'.",
                        false);
            }
        }
        /// <summary>
        /// Only hydrantLayer needs the async path. Its field combos must be rebuilt and awaited
        /// before a caller sets hydrantIdField, associatedPipeIdField or hydrantLateralLengthField;
        /// otherwise those selections would find no items to match.
        /// </summary>
        public async Task SetSemanticValueAsync(
            string elementId,
            object value)
        {
            if (string.Equals(
                elementId,
                "hydrantLayer",
                StringComparison.Ordinal))
            {
                // m_bInit is raised around the selection so the event handler returns early and no
                // second, unawaited reload starts. The previous value is restored in finally, even
                // when SelectComboText throws for an unknown name.
                bool wasInit = m_bInit;
                m_bInit = true;

                try
                {
                    SelectComboText(
                        cmbHydrantLayer,
                        value?.ToString() ?? "");
                }
                finally
                {
                    m_bInit = wasInit;
                }

                // If this runs during Init, the reload is left to ReadDataAsync, which already
                // awaits it.
                if (!wasInit)
                {
                    await ResetHydrantLayerControls();
                }

                return;
            }

            SetSemanticValue(elementId, value);
            // Other ids are handled synchronously; this await only completes the async method.
            await Task.CompletedTask;
        }
        /// <summary>
        /// Runs a button action by id and reports the outcome as a completion value.
        /// onChildFormReady is passed on only for auto-association, where it receives the progress
        /// form before that form is shown.
        /// </summary>
        public async Task<SemanticCommandCompletion> InvokeSemanticCommandAsync(string elementId, Action<System.Windows.Forms.Form> onChildFormReady = null)
        {
            switch (elementId)
            {
                case "ok":
                    // A failed save returns Failed and leaves the form open; success sets m_bOK
                    // and closes the form.
                    if (!CloseSemanticDialog(true))
                        return SemanticCommandCompletion.Failed("Fire Flow Options validation failed; the dialog remains open.");
                    return SemanticCommandCompletion.Completed("Fire Flow Options were saved and the dialog closed.");
                case "cancel":
                    // Cancel and close differ only in their message; nothing is saved in either
                    // case.
                    CloseSemanticDialog(false);
                    return SemanticCommandCompletion.Cancelled("Fire Flow Options changes were cancelled and the dialog closed.");
                case "close":
                    CloseSemanticDialog(false);
                    return SemanticCommandCompletion.Cancelled("Fire Flow Options closed without saving changes.");
                case "autoAssociateToPipes":
                    // AssociateHydrants reads the hydrant settings from m_pFireflowOption, so the
                    // controls are saved into it first. This commits all options even if the
                    // dialog is cancelled later. The returned task finishes only when the
                    // background work ends and the progress form has been closed.
                    if (!SaveData())
                        return SemanticCommandCompletion.Failed("Fire Flow Options validation failed; hydrants were not associated to pipes.");
                    return await StartAutoAssociateHydrants(onChildFormReady, closeProgressOnTerminal: true);
                case "updateHydrantSymbols":
                    // Uses the layer name currently shown in the combo, whether or not it has been
                    // saved.
                    return await ApplyDefaultHydrantSymbol(cmbHydrantLayer.Text);
                default:
                    throw FireFlowOptionsSemanticInput.Unknown(
                        elementId,
                        "Unsupported Fire Flow Options command '" +
                        elementId + "'.",
                        true);
            }
        }
        /// <summary>
        /// Returns false only when saving was requested and SaveData rejected the values; the form
        /// then stays open.
        /// </summary>
        public bool CloseSemanticDialog(bool saveChanges)
        {
            if (saveChanges)
            {
                if (!SaveData()) return false;
                m_bOK = true;
            }

            Close();
            return true;
        }
        /// <summary>
        /// Null items become empty strings, so the array never contains null.
        /// </summary>
        static string[] GetComboOptions(
            WFW.ComboBox comboBox)
        {
            return comboBox.Items
                .Cast<object>()
                .Select(item => item?.ToString() ?? "")
                .ToArray();
        }
        string GetTabId(TabPage tabPage)
        {
            if (tabPage == tabPage1) return "settings";
            if (tabPage == tabPage2) return "categories";
            if (tabPage == tabPage3) return "advanced";
            return "";
        }
        /// <summary>
        /// Matching ignores case. Any other id, including an empty one, throws the unavailable
        /// error listing the three valid ids.
        /// </summary>
        void SelectTab(string tabId)
        {
            if (string.Equals(
                tabId,
                "settings",
                StringComparison.OrdinalIgnoreCase))
            {
                tabControl1.SelectedTab = tabPage1;
                return;
            }

            if (string.Equals(
                tabId,
                "categories",
                StringComparison.OrdinalIgnoreCase))
            {
                tabControl1.SelectedTab = tabPage2;
                return;
            }

            if (string.Equals(
                tabId,
                "advanced",
                StringComparison.OrdinalIgnoreCase))
            {
                tabControl1.SelectedTab = tabPage3;
                return;
            }

            throw FireFlowOptionsSemanticInput.Unavailable(
                tabId,
                "Value '" + tabId +
                "' is not available for activeTab.",
                "settings, categories, advanced");
        }
        /// <summary>
        /// Reports maximum velocity only when that radio is checked. Anything else, including
        /// neither radio checked, reports minimum pressure.
        /// </summary>
        string GetMaximumFireFlowConstraintMode()
        {
            return optMaxVelocity.Checked
                ? "maximumVelocity"
                : "minimumPressure";
        }
        /// <summary>
        /// The handler is called after setting Checked because an already-checked radio raises no
        /// event, yet CheckStatus must still run.
        /// </summary>
        void SetMaximumFireFlowConstraintMode(string value)
        {
            if (string.Equals(
                value,
                "minimumPressure",
                StringComparison.OrdinalIgnoreCase))
            {
                optMinPressure.Checked = true;
                optMinPressure_CheckedChanged(
                    optMinPressure,
                    EventArgs.Empty);
                return;
            }

            if (string.Equals(
                value,
                "maximumVelocity",
                StringComparison.OrdinalIgnoreCase))
            {
                optMaxVelocity.Checked = true;
                optMaxVelocity_CheckedChanged(
                    optMaxVelocity,
                    EventArgs.Empty);
                return;
            }

            throw FireFlowOptionsSemanticInput.Unavailable(
                value,
                "Value '" + value +
                "' is not available for " +
                "maximumFireFlowConstraintMode.",
                "minimumPressure, maximumVelocity");
        }
        /// <summary>
        /// Reports hydrants only when that radio is checked, the same rule SaveData uses.
        /// </summary>
        string GetAnalysisTarget()
        {
            return optTargetHydrant.Checked
                ? "hydrants"
                : "junctions";
        }
        /// <summary>
        /// The handler is called explicitly for the same reason, so SetHydrantLayerStatus runs even
        /// when the radio was already checked.
        /// </summary>
        void SetAnalysisTarget(string value)
        {
            if (string.Equals(
                value,
                "junctions",
                StringComparison.OrdinalIgnoreCase))
            {
                optTargetJunction.Checked = true;
                optTargetJunction_CheckedChanged(
                    optTargetJunction,
                    EventArgs.Empty);
                return;
            }

            if (string.Equals(
                value,
                "hydrants",
                StringComparison.OrdinalIgnoreCase))
            {
                optTargetHydrant.Checked = true;
                optTargetHydrant_CheckedChanged(
                    optTargetHydrant,
                    EventArgs.Empty);
                return;
            }

            throw FireFlowOptionsSemanticInput.Unavailable(
                value,
                "Value '" + value +
                "' is not available for analysisTarget.",
                "junctions, hydrants");
        }
        /// <summary>
        /// Reports the lateral layer mode only when its radio is checked, the same rule SaveData
        /// uses.
        /// </summary>
        string GetHydrantConnectivityMode()
        {
            return optHydrantLatLayer.Checked
                ? "connectedLateralLayer"
                : "associatedPipeIdField";
        }
        /// <summary>
        /// Matches the two mode ids ignoring case. Each branch re-runs SetHydrantLayerStatus
        /// through the handler.
        /// </summary>
        void SetHydrantConnectivityMode(string value)
        {
            if (string.Equals(
                value,
                "associatedPipeIdField",
                StringComparison.OrdinalIgnoreCase))
            {
                optHydrantPipeID.Checked = true;
                optHydrantPipeID_CheckedChanged(
                    optHydrantPipeID,
                    EventArgs.Empty);
                return;
            }

            if (string.Equals(
                value,
                "connectedLateralLayer",
                StringComparison.OrdinalIgnoreCase))
            {
                optHydrantLatLayer.Checked = true;
                optHydrantLatLayer_CheckedChanged(
                    optHydrantLatLayer,
                    EventArgs.Empty);
                return;
            }

            throw FireFlowOptionsSemanticInput.Unavailable(
                value,
                "Value '" + value +
                "' is not available for " +
                "hydrantConnectivityMode.",
                "associatedPipeIdField, " +
                "connectedLateralLayer");
        }
        /// <summary>
        /// Selects the first item whose text equals the request, ignoring case. For example, with
        /// items "", "PipeID", a request for "pipeid" selects "PipeID". Assigning SelectedItem
        /// raises SelectedIndexChanged when the selection changes, which matters for
        /// cmbHydrantLayer.
        /// </summary>
        static void SelectComboText(
            WFW.ComboBox comboBox,
            string text)
        {
            foreach (object item in comboBox.Items)
            {
                string itemText = item?.ToString();
                if (!string.Equals(
                    itemText,
                    text,
                    StringComparison.OrdinalIgnoreCase))
                    continue;

                comboBox.SelectedItem = item;
                return;
            }

            // When nothing matched, an empty request clears the text; combos with a leading empty
            // item would already have matched it in the loop. Any other text throws, listing the
            // available items plus the empty string.
            if (string.IsNullOrEmpty(text))
            {
                comboBox.Text = "";
                return;
            }

            throw FireFlowOptionsSemanticInput.Unavailable(
                text,
                "Value '" + text +
                "' is not available for " +
                comboBox.Name + ".",
                string.Join(
                    ", ",
                    GetComboOptions(comboBox)) +
                " or empty string");
        }
        /// <summary>
        /// Recomputes enable states from scratch. Available flow gates everything: cleared, it
        /// disables minimum pressure, maximum fire flow, both constraint radios and saved
        /// selection. With available and maximum flow on, minimum-pressure mode enables the
        /// max-flow minimum pressure and limiting velocity, and maximum-velocity mode enables max
        /// velocity and limiting pressure. Dual constraints is enabled in both modes. For example,
        /// available on, max flow on and max velocity checked enables txtMaxVelocity and
        /// txtLimitingPressure, but not txtMaxFlowMinPressure or txtLimitingVelocity.
        /// </summary>
        void CheckStatus()
        {
            txtMinPressure.Enabled = chkCalculateAvailableFlow.Checked;
            lblMinPressure.Enabled = chkCalculateAvailableFlow.Checked;

            chkCalculateMaxFireflow.Enabled = chkCalculateAvailableFlow.Checked;

            optMinPressure.Enabled = chkCalculateMaxFireflow.Checked && chkCalculateAvailableFlow.Checked;
            optMaxVelocity.Enabled = chkCalculateMaxFireflow.Checked && chkCalculateAvailableFlow.Checked;

          

            txtMaxFlowMinPressure.Enabled = chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked; 
            lblMaxFlowMinPressure.Enabled = chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked;
            lblLimitingVelocity.Enabled = chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked;
            txtLimitingVelocity.Enabled = chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked;
            lblLimitingVelocityUnit.Enabled = chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked;

            txtMaxVelocity.Enabled = chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked;
            lblMaxVelocity.Enabled = chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked;

            lblLimitingPressure.Enabled = chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked;
            txtLimitingPressure.Enabled = chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked;
            lblLimitingPressureUnit.Enabled = chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked;

            chkDualConstraints.Enabled = chkCalculateMaxFireflow.Checked && chkCalculateAvailableFlow.Checked;

            // The selection combo needs both available flow and the apply checkbox to be checked.
            chkApplySavedSelection.Enabled = chkCalculateAvailableFlow.Checked;
            cmbSelection.Enabled = chkApplySavedSelection.Checked && chkCalculateAvailableFlow.Checked;
        }

        /// <summary>
        /// Each of these checkbox and radio handlers only re-runs CheckStatus, which derives every
        /// dependent state.
        /// </summary>
        private void chkCalculateMaxFireflow_CheckedChanged(object sender, EventArgs e)
        {
            CheckStatus();
        }

        private void chkMaxVelocity_CheckedChanged(object sender, EventArgs e)
        {
            CheckStatus();
        }

        private void chkApplySavedSelection_CheckedChanged(object sender, EventArgs e)
        {
            CheckStatus();
        }

        private void chkCalculateAvailableFlow_CheckedChanged(object sender, EventArgs e)
        {
            CheckStatus();
        }

        /// <summary>
        /// The designer sets KeyPreview on the form, so F1 reaches this handler even when a child
        /// control has focus. The key opens the fire flow survey help topic.
        /// </summary>
        private void frmFireflowOption_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F1) AssetModule.AssetModule.ShowHelp(this, CyneTra.Application.HelpUtils.HelpList.FireflowSurvey);
        }

        /// <summary>
        /// The lateral diameter, length, roughness and minor loss inputs and their labels are
        /// enabled only while lateral loss is included. Their values are saved either way.
        /// </summary>
        private void chkApplyLateral_CheckedChanged(object sender, EventArgs e)
        {
            lblDiameter.Enabled = chkApplyLateral.Checked;
            txtDiameter.Enabled = chkApplyLateral.Checked;
            lblDiameterUnit.Enabled = chkApplyLateral.Checked;

            lblLength.Enabled = chkApplyLateral.Checked;
            txtLength.Enabled = chkApplyLateral.Checked;
            lblLengthUnit.Enabled = chkApplyLateral.Checked;

            lblRoughness.Enabled = chkApplyLateral.Checked;
            txtRughness.Enabled = chkApplyLateral.Checked;

            lblLoss.Enabled = chkApplyLateral.Checked;
            txtLoss.Enabled = chkApplyLateral.Checked;
        }

        /// <summary>
        /// An extended run disables the whole Options group and everything in it, and enables the
        /// duration and the minimum residual report instead. Extend alone also satisfies SaveData's
        /// rule that at least one computation be on.
        /// </summary>
        private void chkExtend_CheckedChanged(object sender, EventArgs e)
        {
            groupOptions.Enabled = !chkExtend.Checked;
            txtDuration.Enabled = chkExtend.Checked;

            chkMinResPressure.Enabled = chkExtend.Checked;
        }

        private void optMinPressure_CheckedChanged(object sender, EventArgs e)
        {
            CheckStatus();
        }

        private void optMaxVelocity_CheckedChanged(object sender, EventArgs e)
        {
            CheckStatus();
        }

        /// <summary>
        /// Event handler declared async void. It is skipped while m_bInit is set; otherwise the
        /// reload runs without anyone awaiting it, so the field combos stay empty until the layer's
        /// fields have been read.
        /// </summary>
        private async void cmbHydrantLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await ResetHydrantLayerControls();
        }

        /// <summary>
        /// Starts association from the button with no progress callback. The returned task is not
        /// awaited, and the progress form is left open when the work ends.
        /// </summary>
        public void AutoAssociateHyrant()
        {
            StartAutoAssociateHydrants(null, false);
        }
        /// <summary>
        /// Creates a progress form, attaches DoWorkAssociate, and returns a task that completes
        /// from RunWorkerCompleted, not when this method returns. If the progress form cannot be
        /// initialised, it is disposed and a Failed result is returned at once.
        /// </summary>
        Task<SemanticCommandCompletion> StartAutoAssociateHydrants(Action<WFW.Form> onProgressFormReady, bool closeProgressOnTerminal)
        {
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Associate Hydrants");
            frmCreateProgressStatus pProgressDialog = new frmCreateProgressStatus();
            pProgressDialog.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkAssociate);
            if (!pProgressDialog.Init(pStatusInfo))
            {
                pProgressDialog.Dispose();
                return Task.FromResult(SemanticCommandCompletion.Failed("The native hydrant-association progress dialog could not be initialized."));
            }
            // RunContinuationsAsynchronously keeps awaiting code from running inline inside the
            // RunWorkerCompleted handler when the result is set.
            var completion = new TaskCompletionSource<SemanticCommandCompletion>(TaskCreationOptions.RunContinuationsAsynchronously);
            pProgressDialog.BackgroundWorker.RunWorkerCompleted += (_, args) =>
            {
                SemanticCommandCompletion result;
                // Maps the worker outcome: an exception thrown in DoWork gives Failed with its
                // message, a cancellation gives Cancelled, and anything else gives Completed.
                if (args.Error != null) result = SemanticCommandCompletion.Failed("Hydrant association failed. " + args.Error.Message);
                else if (args.Cancelled) result = SemanticCommandCompletion.Cancelled("Hydrant association was cancelled. Hydrants already processed may remain associated.");
                else result = SemanticCommandCompletion.Completed("Hydrant association completed.");
                // Only the semantic path closes the form. If closing fails, the result becomes
                // Failed, with the original message and the close error joined.
                if (closeProgressOnTerminal && !pProgressDialog.IsDisposed)
                {
                    try { pProgressDialog.Close(); }
                    catch (Exception error) { result = SemanticCommandCompletion.Failed(result.Message + " The progress dialog could not close. " + error.Message); }
                }
                completion.TrySetResult(result);
            };
            try
            {
                // The callback sees the form before Show and before the work starts. Show is
                // modeless, so this method returns while the worker is still running.
                onProgressFormReady?.Invoke(pProgressDialog);
                pProgressDialog.Show();
                pProgressDialog.BackgroundWorker.RunWorkerAsync(pStatusInfo);
            }
            catch
            {
                // Any failure while showing the form or starting the work closes and disposes the
                // form and rethrows, so no task is returned in that case.
                if (!pProgressDialog.IsDisposed)
                {
                    pProgressDialog.Close();
                    pProgressDialog.Dispose();
                }
                throw;
            }
            return completion.Task;
        }
        /// <summary>
        /// Runs on the worker thread. The worker and its event args are stored in the status info
        /// so AssociateHydrants can report progress and flag cancellation. The async work is
        /// blocked on here, so any exception leaves DoWork and appears as the worker's Error.
        /// </summary>
        void DoWorkAssociate(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                ProgressStatusInfo pStatusInfo = e.Argument as ProgressStatusInfo;
                if (pStatusInfo == null) throw new InvalidOperationException("Hydrant association progress state is unavailable.");
                pStatusInfo.Worker = worker;
                pStatusInfo.WorkEventArgs = e; // allow cancel
                pStatusInfo.Message = "Associate hydrants ...";
                AssociateHydrants(pStatusInfo).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Checks every requirement before touching data and throws InvalidOperationException for
        /// the first one that fails: options, hydrant layer name, ID field name, pipe ID field
        /// name, the layer itself, both field indexes, and the pipe layer with its asset ID field.
        /// </summary>
        async System.Threading.Tasks.Task AssociateHydrants(ProgressStatusInfo pStatusInfo)
        {
            if (m_pFireflowOption == null)
            {
                throw new InvalidOperationException("Fire Flow Options are not initialized.");
            }

            if (string.IsNullOrEmpty(m_pFireflowOption.HydrantLayer))
            {
                throw new InvalidOperationException("Hydrant layer is empty.");
            }
            if (string.IsNullOrEmpty(m_pFireflowOption.HydrantIDFld))
            {
                throw new InvalidOperationException("Hydrant ID field is empty.");
            }
            if(string.IsNullOrEmpty(m_pFireflowOption.HydrantPipeIDFld))
            {
                throw new InvalidOperationException("Hydrant Pipe ID field is empty.");
            }
            FeatureLayer pHydrantLayer = LayerWrapper.GetFeatureLayer(m_pFireflowOption.HydrantLayer);
            if (pHydrantLayer == null)
            {
                throw new InvalidOperationException("The hydrant layer is empty.");
            }
            int nHydrantIDField = await LayerWrapper.FindFieldAsync(pHydrantLayer, m_pFireflowOption.HydrantIDFld);
            if (nHydrantIDField < 0)
            {
                throw new InvalidOperationException("Could not find hydrant ID field.");
            }

            int nHydrantPipeIDField  = await LayerWrapper.FindFieldAsync(pHydrantLayer, m_pFireflowOption.HydrantPipeIDFld);
            if (nHydrantPipeIDField < 0)
            {
                throw new InvalidOperationException("Could not find hydrant pipe ID field.");
            }

            // The pipe layer and its asset ID field come from the asset module and the
            // registration info, not from this dialog.
            FeatureLayer pPipeLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pPipeLayer == null)
            {
                throw new InvalidOperationException("The pipe layer is empty.");
            }

            AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            int nPipeIDField = await LayerWrapper.FindFieldAsync(pPipeLayer, pAssetReginfo.GetPipeAssetIDField());
            if (nPipeIDField < 0)
            {
                throw new InvalidOperationException("Could not find pipe ID field.");
            }

            // Get the selected or all hydrants
            RowCursor pAssetCursor = null;
            int nTotalHydrant = 0;
            // A non-empty selection on the hydrant layer limits the run to those features. With no
            // selection, or an empty one, every hydrant is searched and counted.
            Selection pSelection = await LayerWrapper.GetSelection(pHydrantLayer);
            if (pSelection != null)
            {
                nTotalHydrant = (int)(await LayerWrapper.GetCount(pSelection));
                if (nTotalHydrant > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
            }
            if (pAssetCursor == null) 
            {
                pAssetCursor = await LayerWrapper.Search(pHydrantLayer);
                nTotalHydrant = (int)(await LayerWrapper.GetCount(pHydrantLayer));
            }

            // Zero hydrants stops the run with an error. This also keeps the progress division
            // below from dividing by zero.
            if (pAssetCursor == null || nTotalHydrant < 1)
            {
                throw new InvalidOperationException("The hydrant layer is empty or invalid.");
            }

            // check digital model
            WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            // Requires a loaded model with pipes, because each match is checked against the
            // model's pipe dictionary.
            if (pModelInfo == null || pModelInfo.Pipes == null)
            {
                throw new InvalidOperationException("Digital Twin data is empty.");
            }
            Dictionary<String, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);

            int nTotal = 0;
            // Cursor access, the geometry search and Store all run inside QueuedTask.Run, the
            // ArcGIS Pro worker for map and geodatabase calls.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                int nCounter = 0;
                while (pAssetCursor.MoveNext())
                {
                    // Cancellation is checked before each row. Setting Cancel makes the worker
                    // report Cancelled, and rows stored before that stay changed.
                    if (pStatusInfo.Worker.CancellationPending)
                    {
                        pStatusInfo.WorkEventArgs.Cancel = true;
                        return;
                    }

                    // Progress is computed with integer division before the current row is
                    // counted, and is reported only when it rises. For example, with 200 hydrants
                    // the third row gives 100*2/200 = 1, so 1 percent is reported.
                    int percentComplete = (100 * nCounter / nTotalHydrant);
                    if (percentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = percentComplete;
                        pStatusInfo.Worker.ReportProgress(percentComplete);
                    }
                    nCounter++;

                    Feature pAssetRow = (Feature)pAssetCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pAssetRow[nHydrantIDField]);
                    // Hydrants without an ID are skipped, but they still count toward progress.
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    // Takes the ID of the nearest pipe within HydrantDistance of the hydrant's
                    // shape. No pipe in range gives an empty ID, and the hydrant is left
                    // unchanged.
                    string sPipeID = await LayerWrapper.GetClosestIDAsync(pAssetRow.GetShape(), pPipeLayer, nPipeIDField, m_pFireflowOption.HydrantDistance);
                    if(string.IsNullOrEmpty(sPipeID)) continue;
                    // A pipe found in the map but missing from the model dictionary is not
                    // assigned.
                    if (!pPipeDict.ContainsKey(sPipeID)) continue;
                    
                    // Overwrites any pipe ID already on the hydrant and stores the row
                    // immediately. nTotal counts only the stored rows.
                    pAssetRow[nHydrantPipeIDField] = sPipeID;
                    pAssetRow.Store();

                    nTotal++;
                }
                
            });
            // After a cancel no summary is shown; otherwise the number of stored hydrants is
            // reported.
            if (pStatusInfo.WorkEventArgs.Cancel) return;
            CyneTra.Application.ServiceModule.ShowMsg(nTotal.ToString() + " hydrant(s) associated to the pipes." , MessageCategory.Information);
            
            return;
        }

        /// <summary>
        /// Saves first because AssociateHydrants reads m_pFireflowOption rather than the controls.
        /// A rejected save starts nothing.
        /// </summary>
        private void btnAutoAssociate_Click(object sender, EventArgs e)
        {
            if(!SaveData()) return;
            AutoAssociateHyrant();
        }
        /// <summary>
        /// A junction target disables every hydrant control. With a hydrant target, the pipe-ID
        /// method enables the pipe ID field, search distance, auto-associate and lateral length
        /// field, while the lateral layer method enables only the lateral layer combo. The
        /// elevation layer follows the target alone. For example, hydrant target plus lateral layer
        /// leaves txtHydrantDistance disabled and cmbLateralLayer enabled.
        /// </summary>
        void SetHydrantLayerStatus()
        {
            bool bHydrantTarget = optTargetHydrant.Checked;
            bool bUseLateralLayer = optHydrantLatLayer.Checked;

            cmbHydrantLayer.Enabled = bHydrantTarget;
            btnUpdateHydrantSymbol.Enabled = bHydrantTarget;

            lblHydrantIDFld.Enabled = bHydrantTarget;
            cmbHydrantIDFld.Enabled = bHydrantTarget;

            // A disabled group box disables every child control it contains, whatever the child's
            // own Enabled value.
            groupHydrantConnect.Enabled = bHydrantTarget;

            cmbHydrantPipeIDFld.Enabled = bHydrantTarget && !bUseLateralLayer;
            lblSearchDistance.Enabled = bHydrantTarget && !bUseLateralLayer;
            txtHydrantDistance.Enabled = bHydrantTarget && !bUseLateralLayer;
            btnAutoAssociate.Enabled = bHydrantTarget && !bUseLateralLayer;
            lblHydrantLenFld.Enabled = bHydrantTarget && !bUseLateralLayer;
            cmbHydrantLengthFld.Enabled = bHydrantTarget && !bUseLateralLayer;

            cmbLateralLayer.Enabled = bHydrantTarget && bUseLateralLayer;

            lblElevationLayer.Enabled = bHydrantTarget;
            cmbElevationData.Enabled = bHydrantTarget;
        }

        /// <summary>
        /// Both target radios share one refresh. Switching targets raises the event on both radios,
        /// and each run computes the same states.
        /// </summary>
        private void optTargetJunction_CheckedChanged(object sender, EventArgs e)
        {
            SetHydrantLayerStatus();
        }

        private void optTargetHydrant_CheckedChanged(object sender, EventArgs e)
        {
            SetHydrantLayerStatus();
        }

        /// <summary>
        /// Click handler declared async void. Exceptions are caught and shown so none escape the
        /// event. Only a Failed outcome shows a message; success stays silent.
        /// </summary>
        private async void btnUpdateHydrantSymbol_Click(object sender, EventArgs e)
        {
            try
            {
                SemanticCommandCompletion result = await ApplyDefaultHydrantSymbol(cmbHydrantLayer.Text);
                if (string.Equals(result.Outcome, "failed",
                    StringComparison.Ordinal))
                    CyneTra.Application.ServiceModule.ShowMsg(result.Message, MessageCategory.Information);
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Information);
            }
        }

        /// <summary>
        /// Returns Failed without touching the map when the name is empty. Inside QueuedTask.Run it
        /// looks up the layer, builds the default hydrant renderer definition, applies it as the
        /// layer's renderer and makes the layer visible if it is hidden. A missing layer or
        /// definition gives false and the Failed message.
        /// </summary>
        async Task<SemanticCommandCompletion> ApplyDefaultHydrantSymbol(string sLayer)
        {
            if (string.IsNullOrEmpty(sLayer))
            {
                return SemanticCommandCompletion.Failed("A hydrant layer is required before symbols can be updated.");
            }

            bool updated = await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => {
                FeatureLayer pFeatureLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pFeatureLayer == null) return false;

                SimpleRendererDefinition pRendererDef = UDFMapping.GetDefaultHydrantRendererDef();
                if (pRendererDef == null) return false;

                CIMRenderer pRenderer = pFeatureLayer.CreateRenderer(pRendererDef);
                pFeatureLayer.SetRenderer(pRenderer);

                if (!pFeatureLayer.IsVisible) pFeatureLayer.SetVisibility(true);
                return true;
            });

            return updated
                ? SemanticCommandCompletion.Completed("Hydrant symbols were updated.")
                : SemanticCommandCompletion.Failed("Hydrant symbols could not be updated because the layer or default renderer is unavailable.");
        }

       

        /// <summary>
        /// The connection method radios re-run the same status refresh, because they switch which
        /// hydrant connectivity inputs are enabled.
        /// </summary>
        private void optHydrantLatLayer_CheckedChanged(object sender, EventArgs e)
        {
            SetHydrantLayerStatus();
        }

        private void optHydrantPipeID_CheckedChanged(object sender, EventArgs e)
        {
            SetHydrantLayerStatus();
        }
    }
}
