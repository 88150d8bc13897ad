/*
 * A read-only dialog that shows how a draft rehab's cost was worked out. The caller fills a
 * DraftRehabCostCalculationInfo and passes it to the constructor, and Populate copies its values
 * into text boxes. Populate then bolds the inputs the chosen cost formula uses and rebuilds the
 * equation as a row of plain and bold runs. The highlight step and the equation step use the same
 * three-way choice of formula, so a change to one must be made in the other. If the info is null,
 * only a generic title is set.
 */
using CyneTra.Core.Rehab;
using System;
using System.Windows;
using System.Windows.Documents;

namespace CyneTra.ArcGISProUI
{
  /// <summary>
  /// Carries everything the dialog shows. CalculatedCost is shown as given and never recomputed
  /// here. Equation is used only as plain fallback text when the cost record or the draft is
  /// missing.
  /// </summary>
  public sealed class DraftRehabCostCalculationInfo
  {
    public DraftRehabResult DraftRehab { get; set; }
    public RehabCost CostRecord { get; set; }
    public string InspectionIDs { get; set; }
    public string Material { get; set; }
    public double Diameter { get; set; }
    public double Depth { get; set; }
    public RehabCostOption CostOption { get; set; }
    public string CostMethodLabel { get; set; }
    public string Equation { get; set; }
    public string Summary { get; set; }
    public double CalculatedCost { get; set; }
  }

  /// <summary>
  /// Interaction logic for DraftRehabCostCalculation.xaml
  /// </summary>
  public partial class DraftRehabCostCalculation : Window
  {
    public DraftRehabCostCalculation(DraftRehabCostCalculationInfo pInfo)
    {
      InitializeComponent();
      // Populate needs the named controls, and they exist only after InitializeComponent has run.
      Populate(pInfo);
    }

    private void Populate(DraftRehabCostCalculationInfo pInfo)
    {
      // With no info, every field keeps its value from the XAML.
      if (pInfo == null)
      {
        Title = "Draft Rehab Cost Calculation";
        return;
      }

      var pDraft = pInfo.DraftRehab;
      var pCost = pInfo.CostRecord;

      Title = GetDialogTitle(pDraft);
      txtAssetID.Text = ValueOrDash(pDraft?.AssetID);
      txtDraftMethod.Text = ValueOrDash(pDraft?.DraftRehabMethod);
      txtInspectionIDs.Text = ValueOrDash(pInfo.InspectionIDs);
      txtConditionIDs.Text = ValueOrDash(pDraft?.ConditionIDs);
      txtDistance.Text = FormatDistance(pDraft?.Distance ?? 0);
      txtLength.Text = FormatDistance(pDraft?.Length ?? 0);
      txtCode.Text = ValueOrDash(pDraft?.Code);
      // This is the cost stored on the draft, which can differ from CalculatedCost. The equation
      // notes any difference.
      txtStoredCost.Text = FormatMoney(pDraft?.Cost ?? 0);

      txtMaterial.Text = ValueOrDash(pInfo.Material);
      txtDiameter.Text = FormatNumber(pInfo.Diameter);
      txtDepth.Text = FormatNumber(pInfo.Depth);
      // The label is assigned as is, with no dash for an empty value.
      txtCostMethod.Text = pInfo.CostMethodLabel;

      txtCostName.Text = ValueOrDash(pCost?.Name);
      txtCostMaterial.Text = ValueOrDash(pCost?.AssetMaterial);
      txtCostDiameter.Text = FormatNumber(pCost?.Diameter ?? 0);
      txtCostDepth.Text = FormatNumber(pCost?.Depth ?? 0);
      txtCostEach.Text = FormatMoney(pCost?.CostEach ?? 0);
      txtCostPerSize.Text = FormatMoney(pCost?.CostPerSize ?? 0);
      txtCostPerLength.Text = FormatMoney(pCost?.CostPerLength ?? 0);
      txtSetupCost.Text = FormatMoney(pCost?.SetupCost ?? 0);
      txtMaterialCost.Text = FormatMoney(pCost?.MaterialCost ?? 0);
      txtLaborCost.Text = FormatMoney(pCost?.LaborCost ?? 0);
      // Buffer and combine distance show a real 0 as "0", where FormatNumber would show "-".
      txtRehabBuffer.Text = FormatNumberAllowZero(pCost?.RehabBuffer ?? 0);
      txtCombineDistance.Text = FormatNumberAllowZero(pCost?.CombineDistance ?? 0);

      ApplyCostHighlights(pInfo);
      PopulateEquation(pInfo);
    }

    private static string ValueOrDash(string sValue)
    {
      return string.IsNullOrWhiteSpace(sValue) ? "-" : sValue;
    }

    /// <summary>
    /// Zero and negative values show as "-". For example, 0 gives "-", 8.5 gives "8.5" and 12 gives
    /// "12".
    /// </summary>
    private static string FormatNumber(double rValue)
    {
      return rValue > 0
        ? rValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)
        : "-";
    }

    private static string FormatNumberAllowZero(double rValue)
    {
      return rValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    private static string FormatEquationNumber(double rValue)
    {
      return rValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    private static string FormatDistance(double rValue)
    {
      return rValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Money uses the current culture's grouping and exactly two decimals, for example 1234.5
    /// becomes "1,234.50" under en-US. All other numbers use the invariant culture.
    /// </summary>
    private static string FormatMoney(double rValue)
    {
      return rValue.ToString("N2", System.Globalization.CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// The end of the span is distance plus length. For example, Distance 10 and Length 25.5 give
    /// "(10 ft - 35.5 ft)". A blank method shows as "Draft Rehab".
    /// </summary>
    private static string GetDialogTitle(DraftRehabResult pDraft)
    {
      if (pDraft == null)
        return "Draft Rehab Cost Calculation";

      var sMethod = string.IsNullOrWhiteSpace(pDraft.DraftRehabMethod)
        ? "Draft Rehab"
        : pDraft.DraftRehabMethod;
      var rStart = pDraft.Distance;
      var rEnd = pDraft.Distance + pDraft.Length;

      return $"Draft Rehab Cost Calculation - {sMethod} ({FormatDistance(rStart)} ft - {FormatDistance(rEnd)} ft)";
    }

    /// <summary>
    /// Fonts are reset first so that a second call does not leave fields bold from an earlier
    /// formula. Setup, material and labor are always bold once a record and a draft exist, because
    /// the equation always adds them.
    /// </summary>
    private void ApplyCostHighlights(DraftRehabCostCalculationInfo pInfo)
    {
      ResetValueHighlights();
      if (pInfo?.CostRecord == null || pInfo.DraftRehab == null)
        return;

      txtSetupCost.FontWeight = FontWeights.Bold;
      txtMaterialCost.FontWeight = FontWeights.Bold;
      txtLaborCost.FontWeight = FontWeights.Bold;

      // The per-size formula needs a positive diameter and a positive length. CostPerSizeByLength
      // with Diameter 0 fails this test and falls to the cost-each branch, not the per-length
      // branch, because the option does not match.
      if (pInfo.CostOption == RehabCostOption.CostPerSizeByLength &&
          pInfo.Diameter > 0 &&
          pInfo.DraftRehab.Length > 0)
      {
        txtDiameter.FontWeight = FontWeights.Bold;
        txtLength.FontWeight = FontWeights.Bold;
        txtCostPerSize.FontWeight = FontWeights.Bold;
      }
      else if (pInfo.CostOption == RehabCostOption.CostPerLength &&
               pInfo.DraftRehab.Length > 0)
      {
        txtLength.FontWeight = FontWeights.Bold;
        txtCostPerLength.FontWeight = FontWeights.Bold;
      }
      else
      {
        txtCostEach.FontWeight = FontWeights.Bold;
      }
    }

    private void ResetValueHighlights()
    {
      var lstTargets = new[]
      {
        txtLength,
        txtDiameter,
        txtCostEach,
        txtCostPerSize,
        txtCostPerLength,
        txtSetupCost,
        txtMaterialCost,
        txtLaborCost
      };

      foreach (var pText in lstTargets)
      {
        // Any control in the list that is null is skipped.
        if (pText != null)
          pText.FontWeight = FontWeights.Normal;
      }
    }

    private void PopulateEquation(DraftRehabCostCalculationInfo pInfo)
    {
      // Clearing first keeps a repeated call from appending to the previous equation.
      txtEquation.Inlines.Clear();

      if (pInfo?.CostRecord == null || pInfo.DraftRehab == null)
      {
        // Setting Text replaces the inlines with one plain string, so no values are bolded in this
        // case.
        txtEquation.Text = pInfo?.Equation ?? string.Empty;
        return;
      }

      var pCost = pInfo.CostRecord;
      var rLength = pInfo.DraftRehab.Length;
      var rCalculated = pInfo.CalculatedCost;

      if (pInfo.CostOption == RehabCostOption.CostPerSizeByLength &&
          pInfo.Diameter > 0 &&
          rLength > 0)
      {
        // Each input value is added as a bold run between plain text pieces. This branch uses the
        // same condition as the per-size highlight.
        AddEquationText("Cost = Cost / (Diameter * Length) (");
        AddEquationHighlight(FormatEquationNumber(pCost.CostPerSize));
        AddEquationText(") x Diameter (");
        AddEquationHighlight(FormatEquationNumber(pInfo.Diameter));
        AddEquationText(") x Length (");
        AddEquationHighlight(FormatEquationNumber(rLength));
        AddEquationText(")");
      }
      else if (pInfo.CostOption == RehabCostOption.CostPerLength &&
               rLength > 0)
      {
        AddEquationText("Cost = Cost / Length (");
        AddEquationHighlight(FormatEquationNumber(pCost.CostPerLength));
        AddEquationText(") x Length (");
        AddEquationHighlight(FormatEquationNumber(rLength));
        AddEquationText(")");
      }
      else
      {
        AddEquationText("Cost = Cost each (");
        AddEquationHighlight(FormatEquationNumber(pCost.CostEach));
        AddEquationText(")");
      }

      AddEquationText(" + Setup (");
      AddEquationHighlight(FormatEquationNumber(pCost.SetupCost));
      AddEquationText(") + Material (");
      AddEquationHighlight(FormatEquationNumber(pCost.MaterialCost));
      AddEquationText(") + Labor (");
      AddEquationHighlight(FormatEquationNumber(pCost.LaborCost));
      AddEquationText(") = ");
      AddEquationHighlight(FormatEquationNumber(rCalculated));

      // A gap of more than 0.01 appends the stored cost. For example, calculated 1500 and stored
      // 1500.004 show no note, while stored 1450 adds "(stored draft rehab cost: 1450)".
      if (Math.Abs(rCalculated - pInfo.DraftRehab.Cost) > 0.01)
      {
        AddEquationText(" (stored draft rehab cost: " +
                        FormatEquationNumber(pInfo.DraftRehab.Cost) + ")");
      }

    }
    private void AddEquationText(string sText)
    {
      txtEquation.Inlines.Add(new Run(sText));
    }

    /// <summary>
    /// Same as AddEquationText except the run is bold. Bold runs mark the numbers that feed the
    /// result.
    /// </summary>
    private void AddEquationHighlight(string sText)
    {
      var oRun = new Run(sText)
      {
        FontWeight = FontWeights.Bold
      };
      txtEquation.Inlines.Add(oRun);
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
