using System.Globalization;

namespace CyneTra.Core.ML;

/// <summary>
/// One row of the ML tool's permutation feature importance (PFI.csv: feature, model weight,
/// change in AUC, 95% confidence of the mean change), and the recommendation made from it.
/// </summary>
public class PFI
{
    public string Feature { get; set; }
    public decimal Weight { get; set; }
    public double ChangeInAUC { get; set; }
    public double Confidence { get; set; }
    public string Recommendation { get; set; }

    /// <summary>Reads a "Feature3, 0.52, -0.0123, 0.004" line; missing or unreadable numbers are 0.</summary>
    public static PFI FromCsv(string sLine)
    {
        string[] p = (sLine ?? "").Split(',');
        string Field(int i) => i < p.Length ? p[i].Trim() : "";
        decimal.TryParse(Field(1), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal rWeight);
        double.TryParse(Field(2), NumberStyles.Float, CultureInfo.InvariantCulture, out double rChange);
        double.TryParse(Field(3), NumberStyles.Float, CultureInfo.InvariantCulture, out double rConfidence);
        return new PFI { Feature = Field(0), Weight = rWeight, ChangeInAUC = rChange, Confidence = rConfidence };
    }
}
