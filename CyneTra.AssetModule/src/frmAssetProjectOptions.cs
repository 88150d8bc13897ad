/*
 * Edits a project's sizing, risk, tracing and risk-weighting settings. Init fills the fixed lists
 * and calls ReadData, which copies the stored values into the controls and sets which controls are
 * enabled. OK calls SaveData, which writes the controls back into the same project object and
 * closes the dialog. The risk-weight choices depend on the active asset type and on whether the
 * registry is water. The option texts are mapped to and from GroupRiskNormMethod in several
 * places, so the strings must stay identical everywhere.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule;

internal partial class frmAssetProjectOptions : Form
{
  /// <summary>
  /// Project being edited. Init sets it, and it must be called before the form is shown.
  /// </summary>
  ProjectManagementInfo m_pProjectInfo;

  public frmAssetProjectOptions()
  {
    InitializeComponent();
  }
  public bool Init(ProjectManagementInfo pProjectInfo)
  {
    m_pProjectInfo = pProjectInfo;

    // Risk Level
    cmbRiskLevel.Items.Clear();
    // Adds the five RiskLevel values 0 to 4 in order, so a list index equals the enum's integer
    // value. ReadData and SaveData both rely on this.
    for (RiskLevel i = 0; (int)i <= 4; i++)
    {
      cmbRiskLevel.Items.Add(i.ToString());
    }
    cmbRiskLevel.SelectedIndex = 3;

    // Maximum Links
    cmbMaxLinks.Items.Clear();
    for (int i = 0; i <= 10; i++)
    {
      cmbMaxLinks.Items.Add(i);
    }
    // This default is overwritten by ReadData. Because the list is editable, a user can type any
    // text, and SaveData turns text that fails to parse into 0.
    cmbMaxLinks.Text = "5";

    PopulateRiskWeightOptions(m_pProjectInfo.GetProjectRiskNormMethod());

    return ReadData();
  }

  private bool ReadData()
  {
    txtBudget.Text = m_pProjectInfo.ProjectMaxBudget.ToString();
    txtLength.Text = m_pProjectInfo.ProjectMaxLength.ToString();
    // If the stored method is neither 0 nor 1, both buttons stay unchecked, and SaveData then
    // writes 1.
    optByCost.Checked = m_pProjectInfo.ProjectSizingMethod == 0;
    optByLength.Checked = m_pProjectInfo.ProjectSizingMethod == 1;
    // A stored level outside 0 to 4 makes the index invalid, and WinForms throws
    // ArgumentOutOfRangeException.
    cmbRiskLevel.SelectedIndex = (int)m_pProjectInfo.ProjectMaxRiskLeve;
    cmbMaxLinks.Text = m_pProjectInfo.ProjectMaxTracingLinks.ToString();
    txtDistance.Text = m_pProjectInfo.ProjectMaxSearchDistance.ToString();
    chkApplyRiskWeighting.Checked = AssetModule.GetProjectApplyRiskWeighting(m_pProjectInfo);
    PopulateRiskWeightOptions(m_pProjectInfo.GetProjectRiskNormMethod());
    // Setting Checked raises CheckedChanged only when the value changes, so the handler is called
    // directly to sync the combo's enabled state and the tooltip.
    chkApplyRiskWeighting_CheckedChanged(null, null);
    UpdateRiskWeightTooltip();

    CheckProjectStatus();

    return true;
  }

  private bool SaveData()
  {
    m_pProjectInfo.ProjectMaxBudget = StringHandling.Str2Dbl(txtBudget.Text, 0d);
    m_pProjectInfo.ProjectMaxLength = StringHandling.Str2Dbl(txtLength.Text, 0d);
    m_pProjectInfo.ProjectSizingMethod = optByCost.Checked ? 0 : 1;
    m_pProjectInfo.ProjectMaxRiskLeve = (RiskLevel)cmbRiskLevel.SelectedIndex;
    m_pProjectInfo.ProjectMaxTracingLinks = StringHandling.Str2Int(cmbMaxLinks.Text, 0);
    m_pProjectInfo.ProjectMaxSearchDistance = StringHandling.Str2Dbl(txtDistance.Text, 0d);
    // ProjectNormalizeRisk is true only when weighting is checked and Length is chosen. For
    // example, checked plus "Isolated Customers" stores ByIsolatedCustomers but leaves
    // ProjectNormalizeRisk false.
    var riskNormMethod = GetSelectedRiskWeightMethod();
    AssetModule.SetProjectApplyRiskWeighting(m_pProjectInfo, chkApplyRiskWeighting.Checked);
    m_pProjectInfo.ProjectRiskNormMethod = riskNormMethod;
    m_pProjectInfo.ProjectNormalizeRisk = chkApplyRiskWeighting.Checked
      && riskNormMethod == GroupRiskNormMethod.ByLength;

    return true;
  }

  /// <summary>
  /// "Length" is offered only for pipe assets, and the two customer options only for pipes in a
  /// water registry.
  /// </summary>
  private void PopulateRiskWeightOptions(GroupRiskNormMethod nSelectedMethod)
  {
    cmbRiskWeight.Items.Clear();
    cmbRiskWeight.Items.Add("Number of Assets");
    if (IsActivePipe())
      cmbRiskWeight.Items.Add("Length");
    if (IsActivePipe() && IsWaterProject())
    {
      cmbRiskWeight.Items.Add("Isolated Customers");
      cmbRiskWeight.Items.Add("Low Pressure Customers");
    }
    SelectRiskWeightMethod(nSelectedMethod);
  }

  /// <summary>
  /// A stored method that is not available for the current asset type falls back to "Number of
  /// Assets". For example, ByLength on a non-pipe type selects index 0.
  /// </summary>
  private void SelectRiskWeightMethod(GroupRiskNormMethod nSelectedMethod)
  {
    var selectedText = "Number of Assets";
    if (nSelectedMethod == GroupRiskNormMethod.ByLength && IsActivePipe())
      selectedText = "Length";
    else if (nSelectedMethod == GroupRiskNormMethod.ByIsolatedCustomers
      && IsActivePipe() && IsWaterProject())
      selectedText = "Isolated Customers";
    else if (nSelectedMethod == GroupRiskNormMethod.ByLowPressureCustomers
      && IsActivePipe() && IsWaterProject())
      selectedText = "Low Pressure Customers";
    int index = cmbRiskWeight.Items.IndexOf(selectedText);
    cmbRiskWeight.SelectedIndex = index >= 0 ? index : 0;
  }

  /// <summary>
  /// Any text that matches no option, including empty text, maps to ByAsset.
  /// </summary>
  private GroupRiskNormMethod GetSelectedRiskWeightMethod()
  {
    var selected = cmbRiskWeight.Text;
    if (selected == "Length" && IsActivePipe())
      return GroupRiskNormMethod.ByLength;
    if (selected == "Isolated Customers"
      && IsActivePipe() && IsWaterProject())
      return GroupRiskNormMethod.ByIsolatedCustomers;
    if (selected == "Low Pressure Customers"
      && IsActivePipe() && IsWaterProject())
      return GroupRiskNormMethod.ByLowPressureCustomers;
    return GroupRiskNormMethod.ByAsset;
  }

  /// <summary>
  /// Returns false when the service or its registry info is null.
  /// </summary>
  private bool IsActivePipe()
  {
    var info = AssetService.GetInstance()?.AssetRegInfo;
    return info != null && info.IsPipe(info.GetActiveAssetType());
  }

  private bool IsWaterProject()
  {
    return AssetService.GetInstance()?.AssetRegInfo?.IsWater() == true;
  }

  /// <summary>
  /// Both controls show the same tip. When weighting is off, the tip describes a plain sum.
  /// </summary>
  private void UpdateRiskWeightTooltip()
  {
    var tip = chkApplyRiskWeighting.Checked
      ? GetRiskWeightingFormula()
      : "Risk Score = Sum(Risk Score in Project)";
    toolTip1.SetToolTip(chkApplyRiskWeighting, tip);
    toolTip1.SetToolTip(cmbRiskWeight, tip);
  }

  private string GetRiskWeightingFormula()
  {
    return GetSelectedRiskWeightMethod() switch
    {
      GroupRiskNormMethod.ByLength => "Avg Risk Score = Sum(Risk Score * Asset Length / Total Asset Length)",
      GroupRiskNormMethod.ByIsolatedCustomers => "Avg Risk Score = Sum(Risk Score * Isolated Customers / Total Isolated Customers)",
      GroupRiskNormMethod.ByLowPressureCustomers => "Avg Risk Score = Sum(Risk Score * Low Pressure Customers / Total Low Pressure Customers)",
      _ => "Avg Risk Score = Sum(Risk Score in Project) / Number of Assets in Project"
    };
  }

  private void cmbRiskWeight_SelectedIndexChanged(object sender, EventArgs e)
  {
    UpdateRiskWeightTooltip();
  }

  private void chkApplyRiskWeighting_CheckedChanged(object sender, EventArgs e)
  {
    cmbRiskWeight.Enabled = chkApplyRiskWeighting.Checked;
    UpdateRiskWeightTooltip();
  }

  /// <summary>
  /// SaveData currently always returns true, so OK always closes the dialog with OK.
  /// </summary>
  private void okButton_Click(object sender, EventArgs e)
  {
    if (SaveData())
    {
      DialogResult = DialogResult.OK;
      Close();
    }
  }

  private void CheckProjectStatus()
  {
    // Sizing, tracing and distance settings are editable only for RiskAndBudget grouping, or when
    // no project is set.
    bool status = m_pProjectInfo == null || m_pProjectInfo.GroupingMethod == ProjectGroupingMethod.RiskAndBudget;
    groupBox1.Enabled = status;

    label2.Enabled = true;
    cmbRiskLevel.Enabled = true;
    label4.Enabled = status;
    cmbMaxLinks.Enabled = status;
    label3.Enabled = status;
    txtDistance.Enabled = status;
    chkApplyRiskWeighting.Enabled = true;
    cmbRiskWeight.Enabled = chkApplyRiskWeighting.Checked;
    // Only the field that matches the selected sizing method is editable.
    lblBudget.Enabled = status && optByCost.Checked;
    txtBudget.Enabled = status && optByCost.Checked;
    lblLength.Enabled = status && optByLength.Checked;
    txtLength.Enabled = status && optByLength.Checked;
  }

  /// <summary>
  /// Switching methods fires both radio handlers. Each call recomputes every enabled state from
  /// scratch, so running twice gives the same result.
  /// </summary>
  private void optByCost_CheckedChanged(object sender, EventArgs e)
  {
    CheckProjectStatus();
  }

  private void optByLength_CheckedChanged(object sender, EventArgs e)
  {
    CheckProjectStatus();
  }
}
