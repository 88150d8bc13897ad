/*
 * Edits a FireflowOption object through a three-tab dialog. Init copies the object's values into
 * the controls, and SaveData copies them back after checking that at least one compute option is
 * on. CheckedChanged handlers keep each group of inputs enabled only when its controlling checkbox
 * or radio button allows it. A set of semantic methods lets code read and set every control by a
 * string id and run the buttons as commands, without clicking. Auto-association runs on a progress
 * form's BackgroundWorker and writes the nearest model pipe ID into each hydrant row. The m_bInit
 * flag keeps the hydrant layer combo from reloading its field lists while values are loaded in
 * code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.AssetModule;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework;
using System.ComponentModel;
using System.Drawing;

namespace CyneTra.ModelModule
{
  public partial class frmFireflowOption : Form
  {
    /// <summary>
    /// The caller's option object. Init keeps a reference to it, ReadDataAsync reads from it, and
    /// SaveData and AssociateHydrants work directly on that same instance.
    /// </summary>
    private FireflowOption m_pFireflowOption = null;
    /// <summary>
    /// Set to true only after SaveData succeeds from OK or CloseSemanticDialog(true), so the caller
    /// can tell a confirmed dialog from a cancelled one after it closes.
    /// </summary>
    public bool m_bOK = false;

    /// <summary>
    /// True while controls are filled in code. cmbHydrantLayer_SelectedIndexChanged checks it so
    /// that selecting a layer during loading does not start a second field reload.
    /// </summary>
    private bool m_bInit = false;

    /// <summary>
    /// All controls are built here. Nothing is bound to options until Init is called.
    /// </summary>
    public frmFireflowOption()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Call this once after construction and before showing the form. It fills the lists, then
    /// loads the option values, and returns false if either step fails.
    /// </summary>
    public async Task<bool> Init(FireflowOption pFireflowOption)
    {
      // Raised before InitControl because the PopulateHydrantLayerCombo call inside it may set
      // SelectedIndex, which would otherwise start the async field reload.
      m_bInit = true;
      m_pFireflowOption = pFireflowOption;
      bool bOK = InitControl();
      if (bOK)
        bOK = await ReadDataAsync();
      // Cleared only after ReadDataAsync has already reloaded the hydrant fields itself, so later
      // user changes to the layer combo reload them through the event.
      m_bInit = false;
      return bOK;
    }

    /// <summary>
    /// Sets percent masks and unit labels, then fills the selection, time, layer and elevation
    /// combos. The five category values set here are only defaults, because ReadDataAsync
    /// overwrites them from the option object.
    /// </summary>
    private bool InitControl()
    {
      // The "p" mask shows the numeric value as a percentage. For example, 0.9 is displayed as a
      // percent, which is why SaveData reads these boxes back with Pct2Dbl and not Str2Dbl.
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

      txtCat5.Properties.Mask.EditMask = "p";
      txtCat5.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
      txtCat5.Properties.Mask.UseMaskAsDisplayFormat = true;
      txtCat5.Text = "0.5";

      // The unit labels follow the model's unit system. The numbers typed next to them are saved
      // as entered, with no conversion.
      bool bUSUnit = ModelWrapper.IsUSUnit(true);
      lblMaxVelocity.Text = bUSUnit ? "ft/s" : "m/s";
      lblLimitingVelocityUnit.Text = bUSUnit ? "ft/s" : "m/s";
      lblDiameterUnit.Text = bUSUnit ? "in" : "mm";
      lblLengthUnit.Text = bUSUnit ? "ft" : "m";

      PressureUnit punit = ModelWrapper.GetPressureUnit();
      FlowUnit funit = ModelWrapper.GetFlowUnit();
      lblFlowUnit.Text = funit.ToString().ToLower();
      lblMinPressure.Text = punit.ToString();
      lblMaxFlowMinPressure.Text = punit.ToString();
      lblLimitingPressureUnit.Text = punit.ToString();

      cmbSelection.Items.Clear();
      // Each saved selection appears by its file name without the extension. If GetSelectionFiles
      // returns null, the list stays empty, and entries with an empty name are skipped.
      string[] selFiles = AssetService.GetInstance().GetSelectionFiles();
      if (selFiles != null)
      {
        foreach (string selFile in selFiles)
        {
          string sFileName = System.IO.Path.GetFileNameWithoutExtension(selFile);

          if (string.IsNullOrEmpty(sFileName))
            continue;

          cmbSelection.Items.Add(sFileName);
        }
      }

      ModelWrapper.PopulateTimeCombo(cmbTime, true);

      PopulateHydrantLayerCombo();
      PopulateHydrantLateralLayerCombo();

      PopulateElevationDataCombo();

      return true;
    }

    /// <summary>
    /// Lists the raster layers of the active map after a blank first entry, and the blank entry
    /// stands for no elevation layer. With no active map view the combo is left as it is.
    /// </summary>
    private void PopulateElevationDataCombo()
    {
      if (MapView.Active == null)
        return;

      IEnumerable<RasterLayer> rasterLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();

      cmbElevationData.Items.Clear();
      cmbElevationData.Items.Add("");
      foreach (var layer in rasterLayers)
      {
        cmbElevationData.Items.Add(layer.Name);
      }

      // The blank entry is always present at this point, so the combo starts on the blank item
      // until ReadDataAsync selects the stored layer.
      if (cmbElevationData.Items.Count > 0)
        cmbElevationData.SelectedIndex = 0;
    }

    /// <summary>
    /// Adds only point feature layers. Each name containing HYDRANT, in any case, moves the
    /// selection to that entry. With layers "Hydrants" and then "OldHydrant", the later one ends up
    /// selected.
    /// </summary>
    private void PopulateHydrantLayerCombo()
    {
      if (MapView.Active == null)
        return;

      var featureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

      cmbHydrantLayer.Items.Clear();

      foreach (var layer in featureLayers)
      {
        if (layer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.Point)
          continue;

        cmbHydrantLayer.Items.Add(layer.Name);
        if ((layer.Name.ToUpper() == "HYDRANTS") || (layer.Name.ToUpper() == "HYDRANT") || (layer.Name.ToUpper().IndexOf("HYDRANT") >= 0))
        {
          cmbHydrantLayer.SelectedIndex = cmbHydrantLayer.Items.Count - 1;
        }
      }
    }

    /// <summary>
    /// Adds only polyline feature layers, picking "LATERAL" or any name containing HYDRANTLAT. As
    /// with hydrants, the last match in map order wins.
    /// </summary>
    private void PopulateHydrantLateralLayerCombo()
    {
      if (MapView.Active == null)
        return;

      var featureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

      cmbLateralLayer.Items.Clear();

      foreach (var layer in featureLayers)
      {
        if (layer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.Polyline)
          continue;

        cmbLateralLayer.Items.Add(layer.Name);
        if ((layer.Name.ToUpper() == "LATERAL") || (layer.Name.ToUpper().IndexOf("HYDRANTLAT") >= 0))
        {
          cmbLateralLayer.SelectedIndex = cmbLateralLayer.Items.Count - 1;
        }
      }
    }

    /// <summary>
    /// Rebuilds the three field combos from the fields of the selected hydrant layer. The combos
    /// are cleared first, so an empty or unknown layer leaves them empty and no field from the
    /// previous layer remains.
    /// </summary>
    private async Task ResetHydrantLayerControls()
    {
      cmbHydrantIDFld.Items.Clear();
      cmbHydrantPipeIDFld.Items.Clear();
      cmbHydrantLengthFld.Items.Clear();

      string sLayer = cmbHydrantLayer.Text;
      if (string.IsNullOrEmpty(sLayer))
        return;

      FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
      if (layer == null)
        return;

      // This is the only await in the method. Each field combo gets a blank first entry so that
      // "no field" can be selected.
      IReadOnlyList<Field> oList = await LayerWrapper.GetFields(layer);

      cmbHydrantIDFld.Items.Add("");
      cmbHydrantPipeIDFld.Items.Add("");
      cmbHydrantLengthFld.Items.Add("");

      // String fields go to both the ID combo and the pipe-ID combo, because AssociateHydrants
      // writes the pipe ID as text. Double, integer and single fields go to the lateral length
      // combo, and all other field types are left out.
      foreach (var fld in oList)
      {
        if (fld.FieldType == ArcGIS.Core.Data.FieldType.String)
        {
          cmbHydrantIDFld.Items.Add(fld.Name);
          cmbHydrantPipeIDFld.Items.Add(fld.Name);
        }
        else if((fld.FieldType == FieldType.Double) || (fld.FieldType == FieldType.Integer) || (fld.FieldType == FieldType.Single))
          cmbHydrantLengthFld.Items.Add(fld.Name);
      }
    }

    /// <summary>
    /// Copies every option value into its control. The order matters, because the hydrant layer
    /// must be selected and its fields loaded before the stored field names can be selected.
    /// </summary>
    private async Task<bool> ReadDataAsync()
    {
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
      // Exactly one of the two constraint radios is checked, and ApplyMaxVelocity chooses which
      // one.
      if (m_pFireflowOption.ApplyMaxVelocity)
        optMaxVelocity.Checked = true;
      else
        optMinPressure.Checked = true;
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
      // Called directly because setting Checked to the value it already has raises no
      // CheckedChanged event. Without this call the lateral inputs could stay enabled while the
      // box is unchecked.
      chkApplyLateral_CheckedChanged(null, null);
      // With no stored start time, the first time entry is used. When the time list is empty,
      // "00:00" is typed into the combo.
      if (string.IsNullOrEmpty(m_pFireflowOption.StartTime))
      {
        if (cmbTime.Items.Count > 0)
          cmbTime.SelectedIndex = 0;
        else
          cmbTime.Text = "00:00";
      }
      else
      {
        cmbTime.Text = m_pFireflowOption.StartTime;
      }

      chkExtend.Checked = m_pFireflowOption.ExtendRun;
      txtDuration.Text = m_pFireflowOption.Duration.ToString();
      chkMinResPressure.Checked = m_pFireflowOption.ReportMinResidual;               
      // Same reason as the lateral call: it makes the options group and duration box match
      // chkExtend even when Checked did not change.
      chkExtend_CheckedChanged(null, null);

      optTargetJunction.Checked = (m_pFireflowOption.FireflowTarget == FireflowTarget.Junctions);
      optTargetHydrant.Checked = (m_pFireflowOption.FireflowTarget == FireflowTarget.Hydrants);

      // Selected while m_bInit is true, so no event reload runs. The explicit await on the next
      // line loads the fields before the stored field names are selected against them.
      WinControl.SelectComboItem(cmbHydrantLayer, m_pFireflowOption.HydrantLayer);
      await ResetHydrantLayerControls();

      WinControl.SelectComboItem(cmbHydrantIDFld, m_pFireflowOption.HydrantIDFld);
      WinControl.SelectComboItem(cmbHydrantPipeIDFld, m_pFireflowOption.HydrantPipeIDFld);
      txtHydrantDistance.Text = m_pFireflowOption.HydrantDistance.ToString();
      WinControl.SelectComboItem(cmbHydrantLengthFld, m_pFireflowOption.HydrantLatLenFld);

      // Any connect method other than LateralLayer falls back to the associated pipe ID field.
      if (m_pFireflowOption.HydrantConnectMethod == HydrantConnectMethod.LateralLayer)
        optHydrantLatLayer.Checked = true;
      else
        optHydrantPipeID.Checked = true;

      if (!string.IsNullOrEmpty(m_pFireflowOption.HydrantLatLayer))
        WinControl.SelectComboItem(cmbLateralLayer, m_pFireflowOption.HydrantLatLayer);

      // The elevation layer is kept in the shared AssetRegInfo, not in the fire flow options. It
      // is only selected when a value is stored, and otherwise the blank entry stays.
      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      if (!string.IsNullOrEmpty(pRegInfo.ElevationLayer))
        WinControl.SelectComboItem(cmbElevationData, pRegInfo.ElevationLayer);

      return true;
    }

 

    /// <summary>
    /// Validates the inputs, then writes every control into m_pFireflowOption and AssetRegInfo. It
    /// returns false, with nothing written, when extended run, available flow and residual pressure
    /// are all unchecked.
    /// </summary>
    private bool SaveData()
    {            
      if (!chkExtend.Checked && !chkCalculateAvailableFlow.Checked && !chkCalculateResidualPressure.Checked)
      {
        MessageBox.Show(this, "You can not turn off both residual pressure and available computing options.", "Fire Flow Options");
        return false;
      }

      // Numeric boxes are parsed with Str2Dbl, passing 0 as the second argument. Some option
      // fields take float, so those values are cast.
      m_pFireflowOption.MinPressure = (float)StringHandling.Str2Dbl(txtMinPressure.Text, 0);
      m_pFireflowOption.MaxFlowMinPressure = (float)StringHandling.Str2Dbl(txtMaxFlowMinPressure.Text, 0);
      m_pFireflowOption.DefaultDemand = (float)StringHandling.Str2Dbl(txtDemand.Text, 0);                 
      m_pFireflowOption.CalResPress = chkCalculateResidualPressure.Checked;
      m_pFireflowOption.CalAvaiFlow = chkCalculateAvailableFlow.Checked;
      m_pFireflowOption.CalMaxFlow = chkCalculateMaxFireflow.Checked;
      // The category boxes use the percent mask, so they go through Pct2Dbl.
      m_pFireflowOption.Category1 = StringHandling.Pct2Dbl(txtCat1.Text, 0);
      m_pFireflowOption.Category2 = StringHandling.Pct2Dbl(txtCat2.Text, 0);
      m_pFireflowOption.Category3 = StringHandling.Pct2Dbl(txtCat3.Text, 0);
      m_pFireflowOption.Category4 = StringHandling.Pct2Dbl(txtCat4.Text, 0);
      m_pFireflowOption.Category5 = StringHandling.Pct2Dbl(txtCat5.Text, 0);
      m_pFireflowOption.ApplyMaxVelocity = optMaxVelocity.Checked;
      m_pFireflowOption.MaxVelocity = (float)StringHandling.Str2Dbl(txtMaxVelocity.Text, 0);
      m_pFireflowOption.LimitingVelocity = (float)StringHandling.Str2Dbl(txtLimitingVelocity.Text, 0);
      m_pFireflowOption.LimitingPressure = (float)StringHandling.Str2Dbl(txtLimitingPressure.Text, 0);
      m_pFireflowOption.DualConstraints = chkDualConstraints.Checked;
      m_pFireflowOption.ApplySelection = chkApplySavedSelection.Checked;
      m_pFireflowOption.SavedSelectionID = cmbSelection.Text;
      m_pFireflowOption.ApplyLateral = chkApplyLateral.Checked;
      m_pFireflowOption.Diameter = StringHandling.Str2Dbl(txtDiameter.Text, 0);
      m_pFireflowOption.Length = StringHandling.Str2Dbl(txtLength.Text, 0);
      m_pFireflowOption.Roughness = StringHandling.Str2Dbl(txtRughness.Text, 0);
      m_pFireflowOption.Loss = StringHandling.Str2Dbl(txtLoss.Text, 0);
      m_pFireflowOption.StartTime = cmbTime.Text;
      m_pFireflowOption.ExtendRun = chkExtend.Checked;
      m_pFireflowOption.Duration = StringHandling.Str2Dbl(txtDuration.Text, 0);
      m_pFireflowOption.ReportMinResidual = chkMinResPressure.Checked;

      // The target is Hydrants only when the hydrant radio is checked, and Junctions in every
      // other case.
      m_pFireflowOption.FireflowTarget = optTargetHydrant.Checked ? FireflowTarget.Hydrants : FireflowTarget.Junctions;
      m_pFireflowOption.HydrantLayer = cmbHydrantLayer.Text;
      m_pFireflowOption.HydrantIDFld = cmbHydrantIDFld.Text;
      m_pFireflowOption.HydrantPipeIDFld = cmbHydrantPipeIDFld.Text;
      m_pFireflowOption.HydrantDistance = StringHandling.Str2Dbl(txtHydrantDistance.Text, 0);
      m_pFireflowOption.HydrantLatLenFld = cmbHydrantLengthFld.Text;
      m_pFireflowOption.HydrantConnectMethod = optHydrantLatLayer.Checked ? HydrantConnectMethod.LateralLayer : HydrantConnectMethod.AssociatedPipeIDField;
      m_pFireflowOption.HydrantLatLayer = cmbLateralLayer.Text;
      // This changes the shared AssetRegInfo instance directly, so the elevation choice also
      // reaches code outside this option object.
      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      pRegInfo.ElevationLayer = cmbElevationData.Text;
      return true;
    }

    /// <summary>
    /// The dialog stays open when SaveData rejects the input, and m_bOK stays false.
    /// </summary>
    private void okButton_Click(object sender, EventArgs e)
    {
      if (SaveData())
      {
        m_bOK = true;
        this.Close();
      }     
    }

    /// <summary>
    /// Closes without calling SaveData, so m_bOK keeps its value and the option object is not
    /// written by this button.
    /// </summary>
    private void button1_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Takes a snapshot of the current control values, not of m_pFireflowOption, so text that has
    /// not been saved yet is reported. Each combo's list items are returned with it as its allowed
    /// options.
    /// </summary>
    public FireFlowOptionsSemanticState ReadSemanticState()
    {
      // HighRiskCategory is built from the Poor value instead of txtCat5. For example, if Pct2Dbl
      // returns 0.6 from txtCat4, HighRiskCategory becomes "below 0.6".
      double dPoor = StringHandling.Pct2Dbl(txtCat4.Text, 0);
      return new FireFlowOptionsSemanticState
      {
        Title = Text,
        ActiveTab = GetTabId(tabControl1.SelectedTab),
        DefaultFireFlowDemand = StringHandling.Str2Dbl(txtDemand.Text, 0),
        EpsStartTime = cmbTime.Text,
        ExtendedFireFlowDurationEnabled = chkExtend.Checked,
        ExtendedFireFlowDurationHours = StringHandling.Str2Dbl(txtDuration.Text, 0),
        ReportMinimumResidualPressure = chkMinResPressure.Checked,
        ComputeResidualPressure = chkCalculateResidualPressure.Checked,
        ComputeAvailableFireFlow = chkCalculateAvailableFlow.Checked,
        AvailableFireFlowMinimumPressure = StringHandling.Str2Dbl(txtMinPressure.Text, 0),
        ComputeMaximumFireFlow = chkCalculateMaxFireflow.Checked,
        MaximumFireFlowConstraintMode = GetMaximumFireFlowConstraintMode(),
        MaximumFireFlowMinimumPressure = StringHandling.Str2Dbl(txtMaxFlowMinPressure.Text, 0),
        LimitingVelocity = StringHandling.Str2Dbl(txtLimitingVelocity.Text, 0),
        MaximumVelocity = StringHandling.Str2Dbl(txtMaxVelocity.Text, 0),
        LimitingPressure = StringHandling.Str2Dbl(txtLimitingPressure.Text, 0),
        DualConstraints = chkDualConstraints.Checked,
        ApplySavedSelection = chkApplySavedSelection.Checked,
        SavedSelection = cmbSelection.Text,
        ExcellentCategory = StringHandling.Pct2Dbl(txtCat1.Text, 0),
        GoodCategory = StringHandling.Pct2Dbl(txtCat2.Text, 0),
        FairCategory = StringHandling.Pct2Dbl(txtCat3.Text, 0),
        PoorCategory = dPoor,
        HighRiskCategory = "below " + dPoor.ToString(),
        CategoryEvaluationNote = txtDescription.Text,
        AnalysisTarget = GetAnalysisTarget(),
        HydrantLayer = cmbHydrantLayer.Text,
        HydrantIdField = cmbHydrantIDFld.Text,
        HydrantConnectivityMode = GetHydrantConnectivityMode(),
        AssociatedPipeIdField = cmbHydrantPipeIDFld.Text,
        SearchDistance = StringHandling.Str2Dbl(txtHydrantDistance.Text, 0),
        HydrantLateralLengthField = cmbHydrantLengthFld.Text,
        ConnectedLateralLayer = cmbLateralLayer.Text,
        HydrantElevationLayer = cmbElevationData.Text,
        IncludeHydrantLateralLoss = chkApplyLateral.Checked,
        LateralDiameter = StringHandling.Str2Dbl(txtDiameter.Text, 0),
        DefaultLateralLength = StringHandling.Str2Dbl(txtLength.Text, 0),
        LateralRoughness = StringHandling.Str2Dbl(txtRughness.Text, 0),
        LateralMinorLoss = StringHandling.Str2Dbl(txtLoss.Text, 0),
        TabOptions = new[] { "settings", "categories", "advanced" },
        MaximumFireFlowConstraintModeOptions = new[] { "minimumPressure", "maximumVelocity" },
        AnalysisTargetOptions = new[] { "junctions", "hydrants" },
        HydrantConnectivityModeOptions = new[] { "associatedPipeIdField", "connectedLateralLayer" },
        SavedSelectionOptions = GetComboOptions(cmbSelection),
        EpsStartTimeOptions = GetComboOptions(cmbTime),
        HydrantLayerOptions = GetComboOptions(cmbHydrantLayer),
        HydrantIdFieldOptions = GetComboOptions(cmbHydrantIDFld),
        AssociatedPipeIdFieldOptions = GetComboOptions(cmbHydrantPipeIDFld),
        HydrantLateralLengthFieldOptions = GetComboOptions(cmbHydrantLengthFld),
        ConnectedLateralLayerOptions = GetComboOptions(cmbLateralLayer),
        HydrantElevationLayerOptions = GetComboOptions(cmbElevationData)
      };
    }

    /// <summary>
    /// Sets one control by its semantic id. A checkbox or radio change also calls its handler
    /// directly, because assigning the same Checked value raises no event and the enabled states
    /// would not be refreshed. A null value becomes "" for text, and Convert.ToBoolean(null) gives
    /// false.
    /// </summary>
    public void SetSemanticValue(string elementId, object value)
    {
      switch (elementId)
      {
        // These ids exist in ReadSemanticState but cannot be written here, so the method throws
        // instead of ignoring the value.
        case "title":
          throw new InvalidOperationException("Fire Flow Options element 'title' is read-only.");
        case "activeTab":
          SelectTab(value?.ToString() ?? "");
          break;
        case "defaultFireFlowDemand":
          txtDemand.Text = value?.ToString() ?? "";
          break;
        case "epsStartTime":
          SelectComboText(cmbTime, value?.ToString() ?? "");
          break;
        case "extendedFireFlowDurationEnabled":
          chkExtend.Checked = Convert.ToBoolean(value);
          chkExtend_CheckedChanged(chkExtend, EventArgs.Empty);
          break;
        case "extendedFireFlowDurationHours":
          txtDuration.Text = value?.ToString() ?? "";
          break;
        case "reportMinimumResidualPressure":
          chkMinResPressure.Checked = Convert.ToBoolean(value);
          break;
        // This checkbox has no CheckedChanged handler in the designer, so CheckStatus is called
        // directly.
        case "computeResidualPressure":
          chkCalculateResidualPressure.Checked = Convert.ToBoolean(value);
          CheckStatus();
          break;
        case "computeAvailableFireFlow":
          chkCalculateAvailableFlow.Checked = Convert.ToBoolean(value);
          chkCalculateAvailableFlow_CheckedChanged(chkCalculateAvailableFlow, EventArgs.Empty);
          break;
        case "availableFireFlowMinimumPressure":
          txtMinPressure.Text = value?.ToString() ?? "";
          break;
        case "computeMaximumFireFlow":
          chkCalculateMaxFireflow.Checked = Convert.ToBoolean(value);
          chkCalculateMaxFireflow_CheckedChanged(chkCalculateMaxFireflow, EventArgs.Empty);
          break;
        case "maximumFireFlowConstraintMode":
          SetMaximumFireFlowConstraintMode(value?.ToString() ?? "");
          break;
        case "maximumFireFlowMinimumPressure":
          txtMaxFlowMinPressure.Text = value?.ToString() ?? "";
          break;
        case "limitingVelocity":
          txtLimitingVelocity.Text = value?.ToString() ?? "";
          break;
        case "maximumVelocity":
          txtMaxVelocity.Text = value?.ToString() ?? "";
          break;
        case "limitingPressure":
          txtLimitingPressure.Text = value?.ToString() ?? "";
          break;
        case "dualConstraints":
          chkDualConstraints.Checked = Convert.ToBoolean(value);
          break;
        case "applySavedSelection":
          chkApplySavedSelection.Checked = Convert.ToBoolean(value);
          chkApplySavedSelection_CheckedChanged(chkApplySavedSelection, EventArgs.Empty);
          break;
        case "savedSelection":
          SelectComboText(cmbSelection, value?.ToString() ?? "");
          break;
        case "excellentCategory":
          txtCat1.Text = value?.ToString() ?? "";
          break;
        case "goodCategory":
          txtCat2.Text = value?.ToString() ?? "";
          break;
        case "fairCategory":
          txtCat3.Text = value?.ToString() ?? "";
          break;
        case "poorCategory":
          txtCat4.Text = value?.ToString() ?? "";
          break;
        case "highRiskCategory":
          throw new InvalidOperationException("Fire Flow Options element 'highRiskCategory' is read-only.");
        case "categoryEvaluationNote":
          throw new InvalidOperationException("Fire Flow Options element 'categoryEvaluationNote' is read-only.");
        case "analysisTarget":
          SetAnalysisTarget(value?.ToString() ?? "");
          break;
        // In this synchronous path the combo change raises SelectedIndexChanged. When m_bInit is
        // false, the field reload then runs as an async void that is not awaited. Use
        // SetSemanticValueAsync to wait for the field lists.
        case "hydrantLayer":
          SelectComboText(cmbHydrantLayer, value?.ToString() ?? "");
          break;
        case "hydrantIdField":
          SelectComboText(cmbHydrantIDFld, value?.ToString() ?? "");
          break;
        case "hydrantConnectivityMode":
          SetHydrantConnectivityMode(value?.ToString() ?? "");
          break;
        case "associatedPipeIdField":
          SelectComboText(cmbHydrantPipeIDFld, value?.ToString() ?? "");
          break;
        case "searchDistance":
          txtHydrantDistance.Text = value?.ToString() ?? "";
          break;
        case "hydrantLateralLengthField":
          SelectComboText(cmbHydrantLengthFld, value?.ToString() ?? "");
          break;
        case "connectedLateralLayer":
          SelectComboText(cmbLateralLayer, value?.ToString() ?? "");
          break;
        case "hydrantElevationLayer":
          SelectComboText(cmbElevationData, value?.ToString() ?? "");
          break;
        case "includeHydrantLateralLoss":
          chkApplyLateral.Checked = Convert.ToBoolean(value);
          chkApplyLateral_CheckedChanged(chkApplyLateral, EventArgs.Empty);
          break;
        case "lateralDiameter":
          txtDiameter.Text = value?.ToString() ?? "";
          break;
        case "defaultLateralLength":
          txtLength.Text = value?.ToString() ?? "";
          break;
        case "lateralRoughness":
          txtRughness.Text = value?.ToString() ?? "";
          break;
        case "lateralMinorLoss":
          txtLoss.Text = value?.ToString() ?? "";
          break;
        // Unknown ids throw instead of being ignored, so a caller using a misspelled id finds out
        // at once.
        default:
          throw new InvalidOperationException($"Unsupported Fire Flow Options element '{elementId}'.");
      }
    }

    /// <summary>
    /// Only hydrantLayer needs its own async path. Every other id is handled by SetSemanticValue,
    /// which runs synchronously.
    /// </summary>
    public async Task SetSemanticValueAsync(string elementId, object value)
    {
      if (string.Equals(elementId, "hydrantLayer", StringComparison.Ordinal))
      {
        // m_bInit is raised around the selection so the event handler does not start a reload of
        // its own. The previous value is restored in finally, so a throw from SelectComboText does
        // not leave the flag stuck.
        bool wasInit = m_bInit;
        m_bInit = true;
        try { SelectComboText(cmbHydrantLayer, value?.ToString() ?? ""); }
        finally { m_bInit = wasInit; }
        // Reloads only when Init is not already running. During Init, ReadDataAsync performs the
        // reload itself.
        if (!wasInit)
          await ResetHydrantLayerControls();
        return;
      }

      SetSemanticValue(elementId, value);
      await Task.CompletedTask;
    }

    /// <summary>
    /// Runs a button's action through the same handler as a click, so validation and dialog closing
    /// behave exactly as they do for the user.
    /// </summary>
    public void InvokeSemanticCommand(string elementId)
    {
      switch (elementId)
      {
        case "ok":
          okButton_Click(okButton, EventArgs.Empty);
          break;
        case "cancel":
          button1_Click(button1, EventArgs.Empty);
          break;
        case "close":
          // Closes without saving, which leaves m_bOK unchanged.
          CloseSemanticDialog(false);
          break;
        case "autoAssociateToPipes":
          btnAutoAssociate_Click(btnAutoAssociate, EventArgs.Empty);
          break;
        case "updateHydrantSymbols":
          btnUpdateHydrantSymbol_Click(btnUpdateHydrantSymbol, EventArgs.Empty);
          break;
        default:
          throw new InvalidOperationException($"Unsupported Fire Flow Options command '{elementId}'.");
      }
    }

    /// <summary>
    /// Returns false and keeps the dialog open when saving is requested but SaveData rejects the
    /// input. In every other case the dialog closes and the method returns true.
    /// </summary>
    public bool CloseSemanticDialog(bool saveChanges)
    {
      if (saveChanges)
      {
        if (!SaveData())
          return false;
        m_bOK = true;
      }
      Close();
      return true;
    }

    /// <summary>
    /// Each list item becomes its ToString text, and a null item becomes "", so blank entries
    /// appear as empty strings.
    /// </summary>
    private static string[] GetComboOptions(ComboBox comboBox)
    {
      return comboBox.Items.Cast<object>().Select(item => item?.ToString() ?? "").ToArray();
    }

    /// <summary>
    /// Tabs are compared by reference. A null or unknown page gives "".
    /// </summary>
    private string GetTabId(TabPage tabPage)
    {
      if (ReferenceEquals(tabPage, tabPage1)) return "settings";
      if (ReferenceEquals(tabPage, tabPage2)) return "categories";
      if (ReferenceEquals(tabPage, tabPage3)) return "advanced";
      return "";
    }

    /// <summary>
    /// Tab ids are matched without regard to case. Any other id throws and leaves the current tab
    /// as it is.
    /// </summary>
    private void SelectTab(string tabId)
    {
      if (string.Equals(tabId, "settings", StringComparison.OrdinalIgnoreCase))
        tabControl1.SelectedTab = tabPage1;
      else if (string.Equals(tabId, "categories", StringComparison.OrdinalIgnoreCase))
        tabControl1.SelectedTab = tabPage2;
      else if (string.Equals(tabId, "advanced", StringComparison.OrdinalIgnoreCase))
        tabControl1.SelectedTab = tabPage3;
      else
        throw new InvalidOperationException($"Value '{tabId}' is not available for activeTab.");
    }

    private string GetMaximumFireFlowConstraintMode()
    {
      return optMaxVelocity.Checked ? "maximumVelocity" : "minimumPressure";
    }

    /// <summary>
    /// The matching handler is called after Checked is set so CheckStatus runs even when the radio
    /// was already checked.
    /// </summary>
    private void SetMaximumFireFlowConstraintMode(string value)
    {
      if (string.Equals(value, "minimumPressure", StringComparison.OrdinalIgnoreCase))
      {
        optMinPressure.Checked = true;
        optMinPressure_CheckedChanged(optMinPressure, EventArgs.Empty);
      }
      else if (string.Equals(value, "maximumVelocity", StringComparison.OrdinalIgnoreCase))
      {
        optMaxVelocity.Checked = true;
        optMaxVelocity_CheckedChanged(optMaxVelocity, EventArgs.Empty);
      }
      else
      {
        throw new InvalidOperationException($"Value '{value}' is not available for maximumFireFlowConstraintMode.");
      }
    }

    private string GetAnalysisTarget()
    {
      return optTargetHydrant.Checked ? "hydrants" : "junctions";
    }

    /// <summary>
    /// It works like the constraint mode setter, but it refreshes the hydrant control states
    /// through SetHydrantLayerStatus.
    /// </summary>
    private void SetAnalysisTarget(string value)
    {
      if (string.Equals(value, "junctions", StringComparison.OrdinalIgnoreCase))
      {
        optTargetJunction.Checked = true;
        optTargetJunction_CheckedChanged(optTargetJunction, EventArgs.Empty);
      }
      else if (string.Equals(value, "hydrants", StringComparison.OrdinalIgnoreCase))
      {
        optTargetHydrant.Checked = true;
        optTargetHydrant_CheckedChanged(optTargetHydrant, EventArgs.Empty);
      }
      else
      {
        throw new InvalidOperationException($"Value '{value}' is not available for analysisTarget.");
      }
    }

    private string GetHydrantConnectivityMode()
    {
      return optHydrantLatLayer.Checked ? "connectedLateralLayer" : "associatedPipeIdField";
    }

    private void SetHydrantConnectivityMode(string value)
    {
      if (string.Equals(value, "associatedPipeIdField", StringComparison.OrdinalIgnoreCase))
      {
        optHydrantPipeID.Checked = true;
        optHydrantPipeID_CheckedChanged(optHydrantPipeID, EventArgs.Empty);
      }
      else if (string.Equals(value, "connectedLateralLayer", StringComparison.OrdinalIgnoreCase))
      {
        optHydrantLatLayer.Checked = true;
        optHydrantLatLayer_CheckedChanged(optHydrantLatLayer, EventArgs.Empty);
      }
      else
      {
        throw new InvalidOperationException($"Value '{value}' is not available for hydrantConnectivityMode.");
      }
    }

    /// <summary>
    /// Matching ignores case. An empty text first tries to match a blank item, and if there is none
    /// it clears the combo text. Any other text that matches no item throws, and the selection
    /// stays as it was.
    /// </summary>
    private static void SelectComboText(ComboBox comboBox, string text)
    {
      foreach (object item in comboBox.Items)
      {
        if (string.Equals(item?.ToString(), text, StringComparison.OrdinalIgnoreCase))
        {
          comboBox.SelectedItem = item;
          return;
        }
      }
      if (string.IsNullOrEmpty(text))
      {
        comboBox.Text = "";
        return;
      }
      throw new InvalidOperationException($"Value '{text}' is not available for {comboBox.Name}.");
    }

    /// <summary>
    /// Computes the enabled state of every Options control from three inputs: the available-flow
    /// box, the max-flow box and the constraint radio. For example, with both boxes checked and
    /// Maximum velocity chosen, the velocity box and the limiting pressure inputs are enabled, and
    /// the minimum pressure and limiting velocity inputs are disabled.
    /// </summary>
    private void CheckStatus()
    {
      txtMinPressure.Enabled = chkCalculateAvailableFlow.Enabled;
      lblMinPressure.Enabled = chkCalculateAvailableFlow.Enabled;

      // Maximum fire flow can only be turned on or off while available flow is checked, and every
      // later condition also requires available flow.
      chkCalculateMaxFireflow.Enabled = chkCalculateAvailableFlow.Checked;
      optMinPressure.Enabled = chkCalculateMaxFireflow.Checked && chkCalculateAvailableFlow.Checked;
      optMaxVelocity.Enabled = chkCalculateMaxFireflow.Checked && chkCalculateAvailableFlow.Checked;

      txtMaxFlowMinPressure.Enabled = (chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked);
      lblMaxFlowMinPressure.Enabled = (chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked);
      lblLimitingVelocity.Enabled = (chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked);
      txtLimitingVelocity.Enabled = (chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked);
      lblLimitingVelocityUnit.Enabled = (chkCalculateMaxFireflow.Checked && optMinPressure.Checked && chkCalculateAvailableFlow.Checked);

      txtMaxVelocity.Enabled = (chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked);
      lblMaxVelocity.Enabled = (chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked);
      lblLimitingPressure.Enabled = (chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked);
      txtLimitingPressure.Enabled = (chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked);
      lblLimitingPressureUnit.Enabled = (chkCalculateMaxFireflow.Checked && optMaxVelocity.Checked && chkCalculateAvailableFlow.Checked);
      chkDualConstraints.Enabled = (chkCalculateMaxFireflow.Checked && chkCalculateAvailableFlow.Checked);

      // A saved selection applies only to the available-flow run, and its combo also needs the
      // apply box checked.
      chkApplySavedSelection.Enabled = chkCalculateAvailableFlow.Checked;
      cmbSelection.Enabled = (chkApplySavedSelection.Checked && chkCalculateAvailableFlow.Checked);
    }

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
    /// KeyPreview is set on the form, so F1 reaches this handler from whichever control has focus.
    /// </summary>
    private void frmFireflowOption_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.F1)
        AssetModule.AssetModule.ShowHelp(this, 64);
    }

    /// <summary>
    /// All lateral loss inputs follow the single include checkbox.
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
    /// An extended run disables the whole Options group and enables only the duration box and the
    /// minimum residual report, so the two modes are never editable at the same time.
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
    /// An async void handler. During Init, or while SetSemanticValueAsync selects a layer, m_bInit
    /// suppresses it so only one reload runs.
    /// </summary>
    private async void cmbHydrantLayer_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_bInit)
        return;

      await ResetHydrantLayerControls();
    }

    /// <summary>
    /// Auto Associate Hydrants
    /// </summary>
    public void AutoAssociateHyrant()
    {
      // The work is attached to the progress form's BackgroundWorker. If the progress form's Init
      // returns false, the form is never shown and no work starts.
      ProgressStatusInfo pstatus = new ProgressStatusInfo("Associate Hydrants");
      frmCreateProgressStatus pfrm = new frmCreateProgressStatus();
      pfrm.BackgroundWorker.DoWork += new DoWorkEventHandler(this.DoWorkAssociate);
      if (!pfrm.Init(pstatus, true))
        return;

      pfrm.Show();
    }

    /// <summary>
    /// Runs on the worker thread. It gets the status through frmCreateProgressStatus.GetInstance(),
    /// so it depends on the progress form created in AutoAssociateHyrant being that instance.
    /// </summary>
    private void DoWorkAssociate(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker pBGWorker = sender as BackgroundWorker;
      if (pBGWorker != null)
      {
        ProgressStatusInfo pstatus = frmCreateProgressStatus.GetInstance().StatusInfo;

        pstatus.Worker = pBGWorker;
        pstatus.WorkEventArgs = e;
        pstatus.Message = "Associate hydrants ...";

        // The association task is polled every 100 ms, and DoEvents pumps pending messages between
        // polls until the task finishes.
        Task t = AssociateHydrants(pstatus);

        while (!t.Wait(100))
        {
          System.Windows.Forms.Application.DoEvents();
        }
      }
    }

    /// <summary>
    /// Uses the layer, field names and distance already saved into m_pFireflowOption, not the live
    /// controls. Each failed check shows one message and stops before any row is written.
    /// Exceptions are caught and shown as messages.
    /// </summary>
    private async Task AssociateHydrants(ProgressStatusInfo pStatusInfo)
    {
      try
      {
        if (m_pFireflowOption == null)
          return;

        if (string.IsNullOrEmpty(m_pFireflowOption.HydrantLayer))
        {
          ServiceModule.ShowMsg("Hydrant layer is empty.", MessageCategory.Error);
          return;
        }

        if (string.IsNullOrEmpty(m_pFireflowOption.HydrantIDFld))
        {
          ServiceModule.ShowMsg("Hydrant ID field is empty.", MessageCategory.Error);
          return;
        }

        if (string.IsNullOrEmpty(m_pFireflowOption.HydrantPipeIDFld))
        {
          ServiceModule.ShowMsg("Hydrant Pipe ID field is empty.", MessageCategory.Error);
          return;
        }

        var pHydrantLayer = LayerWrapper.GetFeatureLayer(m_pFireflowOption.HydrantLayer);
        if (pHydrantLayer == null)
        {
          ServiceModule.ShowMsg("The hydrant layer is empty.", MessageCategory.Error);
          return;
        }


        int nHydrantIDField = await LayerWrapper.FindFieldAsync(pHydrantLayer, m_pFireflowOption.HydrantIDFld);
        if (nHydrantIDField < 0)
        {
          ServiceModule.ShowMsg("Could not find hydrant ID field.", MessageCategory.Error);
          return;
        }

        int nHydrantPipeIDField = await LayerWrapper.FindFieldAsync(pHydrantLayer, m_pFireflowOption.HydrantPipeIDFld);
        if (nHydrantPipeIDField < 0)
        {
          ServiceModule.ShowMsg("Could not find hydrant pipe ID field.", MessageCategory.Error);
          return;
        }


        // The pipe ID field comes from the asset registration, not from the hydrant settings.
        var pPipeLayer = AssetModule.AssetModule.GetPipeLayer();
        if (pPipeLayer == null)
        {
          ServiceModule.ShowMsg("The pipe layer is empty.", MessageCategory.Error);
          return;
        }

        AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

        int nPipeIDField = await LayerWrapper.FindFieldAsync(pPipeLayer, pAssetReginfo.GetPipeAssetIDField());
        if (nPipeIDField < 0)
        {
          ServiceModule.ShowMsg("Could not find pipe ID field.", MessageCategory.Error);
          return;
        }

        // Only the selected hydrants are processed when the layer has a selection. With no
        // selection, every hydrant is processed. For example, 3 selected out of 200 gives
        // nTotalHydrant 3, and with 0 selected it gives 200.
        RowCursor pAssetCursor = null;
        int nTotalHydrant = 0;
        Selection pSelection = await LayerWrapper.GetSelection(pHydrantLayer);
        if (pSelection != null)
        {
          long lTotalHydrant = await LayerWrapper.GetCount(pSelection);
          nTotalHydrant = (int)lTotalHydrant;
          if (nTotalHydrant > 0)
          {
            pAssetCursor = await LayerWrapper.Search(pSelection, true);
          }
        }

        if (pAssetCursor == null)
        {
          pAssetCursor = await LayerWrapper.Search(pHydrantLayer);
          long lTotalHydrant = await LayerWrapper.GetCount(pHydrantLayer);
          nTotalHydrant = (int)lTotalHydrant;
        }

        // This also stops before the percentage calculation, which divides by nTotalHydrant.
        if ((pAssetCursor == null) || (nTotalHydrant < 1))
        {
          ServiceModule.ShowMsg("The hydrant layer is empty or invalid.", MessageCategory.Error);
          return;
        }


        WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
        if (pModelInfo == null || pModelInfo.Pipes == null)
        {
          ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Error);
          return;
        }

        // Used below to drop nearby pipes that are not in the model, so a hydrant is only linked
        // to a pipe ID the model knows.
        Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);

        int nTotal = 0;
        // Cursor access and row edits run on the QueuedTask thread that ArcGIS Pro uses for data
        // operations.
        await QueuedTask.Run(async () =>
        {
          int nCounter = 0;

          while (pAssetCursor.MoveNext())
          {
            if (pStatusInfo != null)
            {
              // On cancel, only the lambda returns. The count message after QueuedTask.Run still
              // appears, showing how many rows were stored before the cancel.
              if (pStatusInfo.Worker.CancellationPending)
              {
                pStatusInfo.WorkEventArgs.Cancel = true;
                return;
              }
              else
              {
                // Progress is computed from nCounter before it is incremented. With 200 hydrants,
                // the 50th row gives 100*49/200 = 24. A report is only sent when the percentage
                // rises above the highest value already reached.
                int nPerComplete = 100 * nCounter / nTotalHydrant;
                if (nPerComplete > pStatusInfo.HighestPercentageReached)
                {
                  pStatusInfo.HighestPercentageReached = nPerComplete;
                  pStatusInfo.Worker.ReportProgress(nPerComplete);
                }
              }

              nCounter++;
            }

            Feature pAssetRow = (Feature)pAssetCursor.Current;

            string sAssetID = StringHandling.DBObj2Str(pAssetRow[nHydrantIDField]);
            // Rows with an empty hydrant ID are skipped and are not counted.
            if (string.IsNullOrEmpty(sAssetID))
              continue;

            // The nearest pipe is searched within HydrantDistance. When no pipe is found the
            // result is empty and the hydrant keeps its current pipe ID.
            string sPipeID = await LayerWrapper.GetClosestIDAsync(pAssetRow.GetShape(), pPipeLayer, nPipeIDField, m_pFireflowOption.HydrantDistance);
            if (string.IsNullOrEmpty(sPipeID))
            {
              continue;
            }

            if (!pPipeDict.ContainsKey(sPipeID))
              continue;

            // The pipe ID overwrites the hydrant's pipe ID field and the row is stored at once.
            // nTotal counts only these stored rows.
            pAssetRow[nHydrantPipeIDField] = sPipeID;
            pAssetRow.Store();
            nTotal++;
          }

        }, TaskCreationOptions.None);


        ServiceModule.ShowMsg(nTotal.ToString() + " hydrant(s) associated to the pipes.", MessageCategory.Error);

      }
      catch (Exception ex)
      {
        ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
      }

    }

    /// <summary>
    /// SaveData runs first because AssociateHydrants reads its layer, field and distance settings
    /// from the option object. This also writes all the other current values into that object.
    /// </summary>
    private void btnAutoAssociate_Click(object sender, EventArgs e)
    {
      if (!SaveData())
        return;
      AutoAssociateHyrant();
    }

    /// <summary>
    /// Hydrant controls are enabled only when the hydrant target is chosen. Inside that, the
    /// pipe-ID inputs and the lateral layer combo exclude each other. For example, with hydrant
    /// target and lateral-layer mode, only cmbLateralLayer is enabled in the connectivity group.
    /// </summary>
    private void SetHydrantLayerStatus()
    {
      bool bHydrant = optTargetHydrant.Checked;
      bool bLat = optHydrantLatLayer.Checked;

      cmbHydrantLayer.Enabled = bHydrant;
      btnUpdateHydrantSymbol.Enabled = bHydrant;
      lblHydrantIDFld.Enabled = bHydrant;
      cmbHydrantIDFld.Enabled = bHydrant;
      groupHydrantConnect.Enabled = bHydrant;

      cmbHydrantPipeIDFld.Enabled = bHydrant && !bLat;
      lblSearchDistance.Enabled = bHydrant && !bLat;
      txtHydrantDistance.Enabled = bHydrant && !bLat;
      btnAutoAssociate.Enabled = bHydrant && !bLat;
      lblHydrantLenFld.Enabled = bHydrant && !bLat;
      cmbHydrantLengthFld.Enabled = bHydrant && !bLat;

      cmbLateralLayer.Enabled = bHydrant & bLat;

      lblElevationLayer.Enabled = bHydrant;
      cmbElevationData.Enabled = bHydrant; 
      
    }

    private void optTargetJunction_CheckedChanged(object sender, EventArgs e)
    {
      SetHydrantLayerStatus();
    }

    private void optTargetHydrant_CheckedChanged(object sender, EventArgs e)
    {
      SetHydrantLayerStatus();
    }

    /// <summary>
    /// An empty layer name does nothing. The symbol task is started without being awaited, so the
    /// click returns at once.
    /// </summary>
    private void btnUpdateHydrantSymbol_Click(object sender, EventArgs e)
    {
      if (string.IsNullOrEmpty(cmbHydrantLayer.Text))
        return;

      ApplyDefaultHydrantSymbol(cmbHydrantLayer.Text);
    }

    private async Task ApplyDefaultHydrantSymbol(string sLayer)
    {

      // Layer lookup and renderer changes run on QueuedTask, because ArcGIS Pro requires map
      // changes on that thread. A missing layer ends the task quietly.
      await QueuedTask.Run(async () =>
      {
        FeatureLayer lyr = LayerWrapper.GetFeatureLayer(sLayer);
        if (lyr == null)
          return;

        // The renderer is only replaced when a definition is returned. The layer is made visible
        // in either case.
        SimpleRendererDefinition simpleRender = UDFMapping.GetDefaultHydrantRendererDef();
        if (simpleRender != null)
        {
          ArcGIS.Core.CIM.CIMRenderer render = lyr.CreateRenderer(simpleRender);
          lyr.SetRenderer(render);
        }

        if (!lyr.IsVisible)
          lyr.SetVisibility(true);
      }, TaskCreationOptions.None);


    }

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
