namespace CyneTra.Core.Risk;

/// <summary>
/// Values of RiskInfo.RiskCaculationMethod, which is stored as an int: 0 normalisation,
/// 1 classification, 2 risk rating (ML).
/// </summary>
public static class RiskCalcMethod
{
    public const int Normalization = 0;
    public const int Classification = 1;
    public const int ML = 2;
}
